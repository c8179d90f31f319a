using System;
using System.Runtime.InteropServices;
using cbf200__P;

namespace callback.CBFSFilter {

public class Constants {
    /// <summary>Grant no access.</summary>
    public const int ACCESS_NONE = 0;
    /// <summary>Changes not allowed.</summary>
    public const int ACCESS_READ_ONLY = 1;
    /// <summary>Reading not allowed.</summary>
    public const int ACCESS_WRITE_ONLY = 2;
    /// <summary>Requesting DELETE access not allowed.</summary>
    public const int ACCESS_DELETE_PROTECT = 4;
    /// <summary>Requesting execute access not allowed.</summary>
    public const int ACCESS_EXECUTE_PROTECT = 8;
    /// <summary>Changing the access control list not allowed.</summary>
    public const int ACCESS_NO_CHANGE_DAC = 16;
    /// <summary>Changing the owner not allowed.</summary>
    public const int ACCESS_NO_CHANGE_OWNER = 32;
    /// <summary>Renaming not allowed.</summary>
    public const int ACCESS_RENAME_PROTECT = 64;
    /// <summary>Delete-only opening requests not allowed.</summary>
    public const int ACCESS_DELETE_ONLY_PROTECT = 128;
    /// <summary>File accesses coming from other machines not allowed.</summary>
    public const int ACCESS_REMOTE_ACCESS_PROTECT = 256;
    /// <summary>Blocks all access. will result in STATUS_ACCESS_DENIED error for all kinds of access requests.</summary>
    public const int ACCESS_DENY_ALL = 512;
    /// <summary>All CBFS FS security flags.</summary>
    public const int ACCESS_ALL_FLAGS = -1;

    /// <summary>Disable all events.</summary>
    public const long FS_CE_NONE = 0L;

    /// <summary>Fires before file is created.</summary>
    public const long FS_CE_BEFORE_CREATE = 1L;

    /// <summary>Fires after file is created.</summary>
    public const long FS_CE_AFTER_CREATE = 2L;

    /// <summary>Fires before file is opened.</summary>
    public const long FS_CE_BEFORE_OPEN = 4L;

    /// <summary>Fires after file is opened.</summary>
    public const long FS_CE_AFTER_OPEN = 8L;

    /// <summary>Fires before reading data from file.</summary>
    public const long FS_CE_BEFORE_READ = 16L;

    /// <summary>Fires after reading data from file.</summary>
    public const long FS_CE_AFTER_READ = 32L;

    /// <summary>Fires before writing data to file.</summary>
    public const long FS_CE_BEFORE_WRITE = 64L;

    /// <summary>Fires after writing data to file.</summary>
    public const long FS_CE_AFTER_WRITE = 128L;

    /// <summary>Fires before a lock operation is performed on a file.</summary>
    public const long FS_CE_BEFORE_LOCK_CONTROL = 256L;

    /// <summary>Fires after a lock operation is performed on a file.</summary>
    public const long FS_CE_AFTER_LOCK_CONTROL = 512L;

    /// <summary>Fires before file cleanup is performed (flush buffers, set file attributes, delete on close, etc).</summary>
    public const long FS_CE_BEFORE_CLEANUP = 1024L;

    /// <summary>Fires after file cleanup is performed (flush buffers, set file attributes, delete on close, etc).</summary>
    public const long FS_CE_AFTER_CLEANUP = 2048L;

    /// <summary>Fires before file closing operations in kernel mode.</summary>
    public const long FS_CE_BEFORE_CLOSE = 4096L;

    /// <summary>Fires after file closing operations in kernel mode.</summary>
    public const long FS_CE_AFTER_CLOSE = 8192L;

    /// <summary>Fires before allowing file deletion.</summary>
    public const long FS_CE_BEFORE_CAN_DELETE = 16384L;

    /// <summary>Fires after allowing file deletion.</summary>
    public const long FS_CE_AFTER_CAN_DELETE = 32768L;

    /// <summary>Fires before marking the file for deletion.</summary>
    public const long FS_CE_BEFORE_DELETE = 65536L;

    /// <summary>Fires after marking the file for deletion.</summary>
    public const long FS_CE_AFTER_DELETE = 131072L;

    /// <summary>Fires before renaming the file to a different name while keeping it in the same directory.</summary>
    public const long FS_CE_BEFORE_RENAME = 262144L;

    /// <summary>Fires after renaming the file to a different name while keeping it in the same directory.</summary>
    public const long FS_CE_AFTER_RENAME = 524288L;

    /// <summary>Fires before reading security information for a file or directory.</summary>
    public const long FS_CE_BEFORE_GET_SECURITY = 1048576L;

    /// <summary>Fires after reading security information for a file or directory.</summary>
    public const long FS_CE_AFTER_GET_SECURITY = 2097152L;

    /// <summary>Fires after enumerating contents of the directory.</summary>
    public const long FS_CE_AFTER_ENUMERATE_DIRECTORY = 8388608L;

    /// <summary>Fires before reading main information for a file or a directory.</summary>
    public const long FS_CE_BEFORE_QUERY_FILE_INFO = 16777216L;

    /// <summary>Fires after reading main information for a file or a directory.</summary>
    public const long FS_CE_AFTER_QUERY_FILE_INFO = 33554432L;

    /// <summary>Fires after reading FILE_NETWORK_OPEN_INFORMATION for a file or a directory.</summary>
    public const long FS_CE_AFTER_GET_SIZES = 134217728L;

    /// <summary>Fires before setting security information for a file or directory.</summary>
    public const long FS_CE_BEFORE_SET_SECURITY = 268435456L;

    /// <summary>Fires after setting security information for a file or directory.</summary>
    public const long FS_CE_AFTER_SET_SECURITY = 536870912L;

    /// <summary>Fires before setting attributes for a file or a directory.</summary>
    public const long FS_CE_BEFORE_SET_ATTRIBUTES = 1073741824L;

    /// <summary>Fires after setting attributes for a file or a directory.</summary>
    public const long FS_CE_AFTER_SET_ATTRIBUTES = 2147483648L;

    /// <summary>Fires before changing the allocation size of the file.</summary>
    public const long FS_CE_BEFORE_SET_SIZES = 4294967296L;

    /// <summary>Fires after changing the allocation size of the file.</summary>
    public const long FS_CE_AFTER_SET_SIZES = 8589934592L;

    /// <summary>Fires before creating a new link (hard link) for an existing local file.</summary>
    public const long FS_CE_BEFORE_CREATE_HARD_LINK = 17179869184L;

    /// <summary>Fires after creating a new link (hard link) for an existing local file.</summary>
    public const long FS_CE_AFTER_CREATE_HARD_LINK = 34359738368L;

    /// <summary>Fires before performing a filesystem control operation.</summary>
    public const long FS_CE_BEFORE_FSCTL = 68719476736L;

    /// <summary>Fires after performing a filesystem control operation.</summary>
    public const long FS_CE_AFTER_FSCTL = 137438953472L;

    /// <summary>Fires before performing a device control operation.</summary>
    public const long FS_CE_BEFORE_IOCTL = 274877906944L;

    /// <summary>Fires after performing a device control operation.</summary>
    public const long FS_CE_AFTER_IOCTL = 549755813888L;

    /// <summary>Fires before setting certain information about a file or directory.</summary>
    public const long FS_CE_BEFORE_SET_FILE_INFO = 1099511627776L;

    /// <summary>Fires after setting certain information about a file or directory.</summary>
    public const long FS_CE_AFTER_SET_FILE_INFO = 2199023255552L;


    /// <summary>Allow the filter driver to return STATUS_REPARSE with a changed file name.</summary>
    public const long FS_CE_REPARSE_FILENAME = 17592186044416L;

    /// <summary>Allow the filter driver to return STATUS_REPARSE with a reparse tag.</summary>
    public const long FS_CE_REPARSE_TAG = 35184372088832L;

    /// <summary>Enable all events.</summary>
    public const long FS_CE_ALL = -1L;

    /// <summary>Disable all network events.</summary>
    public const long FS_NE_NONE = 0L;

    /// <summary>Filter incoming requests for creating files (CREATE).</summary>
    public const long FS_NE_CREATE = 1L;

    /// <summary>Filter incoming requests for opening existing files (OPEN).</summary>
    public const long FS_NE_OPEN = 2L;

    /// <summary>Filter incoming requests for reading files (READ).</summary>
    public const long FS_NE_READ = 4L;

    /// <summary>Filter incoming requests for writing new data to files (WRITE).</summary>
    public const long FS_NE_WRITE = 8L;

    /// <summary>Filter incoming requests for locking files (LOCK/UNLOCK).</summary>
    public const long FS_NE_LOCK_CONTROL = 16L;

    /// <summary>Filter incoming file cleanup requests (CLEANUP).</summary>
    public const long FS_NE_CLEANUP = 32L;

    /// <summary>Filter incoming file closing requests (CLOSE).</summary>
    public const long FS_NE_CLOSE = 64L;

    /// <summary>Filter incoming requests for checking whether files can be deleted.</summary>
    public const long FS_NE_CAN_DELETE = 128L;

    /// <summary>Filter incoming requests for actual deletion of items (DELETE).</summary>
    public const long FS_NE_DELETE = 256L;

    /// <summary>Filter incoming requests for renaming files and directories.</summary>
    public const long FS_NE_RENAME = 512L;

    /// <summary>Filter incoming requests for reading file security attribute (GET_SECURITY).</summary>
    public const long FS_NE_GET_SECURITY = 1024L;

    /// <summary>Filter incoming requests for a directory enumeration (ENUMERATE_DIRECTORY).</summary>
    public const long FS_NE_ENUMERATE_DIRECTORY = 2048L;

    /// <summary>Filter incoming requests for reading general file and directory information (QUERY_INFORMATION).</summary>
    public const long FS_NE_QUERY_FILE_INFO = 4096L;

    /// <summary>Filter incoming requests for getting file sizes (GET_SIZES).</summary>
    public const long FS_NE_GET_SIZES = 8192L;

    /// <summary>Filter incoming requests for setting file security attribute (SET_SECURITY).</summary>
    public const long FS_NE_SET_SECURITY = 16384L;

    /// <summary>Filter incoming requests for setting file or directory attributes.</summary>
    public const long FS_NE_SET_ATTRIBUTES = 32768L;

    /// <summary>Filter incoming requests for setting the allocation or data size of files.</summary>
    public const long FS_NE_SET_SIZES = 65536L;

    /// <summary>Filter incoming requests for creating hard links to existing files.</summary>
    public const long FS_NE_CREATE_HARD_LINK = 131072L;

    /// <summary>Filter incoming filesystem control requests.</summary>
    public const long FS_NE_FSCTL = 262144L;

    /// <summary>Filter incoming device control requests.</summary>
    public const long FS_NE_IOCTL = 524288L;

    /// <summary>Filter incoming requests for setting certain information about a file or directory.</summary>
    public const long FS_NE_SET_FILE_INFO = 1048576L;

    /// <summary>Filter all incoming events.</summary>
    public const long FS_NE_ALL = -1L;

    /// <summary>Use legacy filter mode.</summary>
    public const int FS_FILTER_MODE_LEGACY = 0;

    /// <summary>Use minifilter mode.</summary>
    public const int FS_FILTER_MODE_MINIFILTER = 1;

    /// <summary>Return path in RealName.</summary>
    public const int FS_REPARSE_CHANGE_PATH = 0;

    /// <summary>Return reparse point.</summary>
    public const int FS_REPARSE_USE_REPARSE_POINT = 1;

    /// <summary>Directory enumeration requested by a user, non-cached.</summary>
    public const int FS_REQUEST_DIR_USER_NONCACHED = 0;

    /// <summary>Directory enumeration requested by a user, cached.</summary>
    public const int FS_REQUEST_DIR_USER_CACHED = 1;

    /// <summary>Directory enumeration requested by the system, non-cached.</summary>
    public const int FS_REQUEST_DIR_SYSTEM_NONCACHED = 2;

    /// <summary>Directory enumeration requested by the system, cached.</summary>
    public const int FS_REQUEST_DIR_SYSTEM_CACHED = 3;

    /// <summary>Do not receive notifications for auto-mounted volumes.</summary>
    public const int FS_MOUNT_IGNORE = 0;

    /// <summary>Receive only notifications for auto-mounted volumes.</summary>
    public const int FS_MOUNT_NOTIFY = 64;

    /// <summary>Generate FileAttachToVolume and FileDetachFromVolume events for auto-mounted volumes.</summary>
    public const int FS_MOUNT_CONTROL = 128;

    /// <summary>Combination of FS_MOUNT_NOTIFY and FS_MOUNT_CONTROL.</summary>
    public const int FS_MOUNT_BOTH = 192;

    /// <summary>Flush file buffers in answer to an open request.</summary>
    public const int FS_FLUSH_FILES_ON_OPEN = 1;

    /// <summary>Flush file buffers on file closure.</summary>
    public const int FS_FLUSH_FILES_ON_CLOSE = 2;

    /// <summary>Close files when filter stops.</summary>
    public const int FS_CLOSE_FILES_ON_STOPFILTER = 4;

    /// <summary>Flush file buffers on filter exit.</summary>
    public const int FS_FLUSH_FILES_ON_STOPFILTER = 8;

    /// <summary>Close files on crash.</summary>
    public const int FS_CLOSE_FILES_ON_CRASH = 16;

    /// <summary>Flush file buffers on crash.</summary>
    public const int FS_FLUSH_FILES_ON_CRASH = 32;

    /// <summary>Enable file encryption support.</summary>
    public const int FS_SUPPORT_FILE_ENCRYPTION = 31;

    /// <summary>Disable all events.</summary>
    public const long REG_CE_NONE = 0L;

    /// <summary>Fires before key is created.</summary>
    public const long REG_CE_BEFORE_CREATE_KEY = 1L;

    /// <summary>Fires after key is created.</summary>
    public const long REG_CE_AFTER_CREATE_KEY = 2L;

    /// <summary>Fires before key is opened.</summary>
    public const long REG_CE_BEFORE_OPEN_KEY = 4L;

    /// <summary>Fires after key is opened.</summary>
    public const long REG_CE_AFTER_OPEN_KEY = 8L;

    /// <summary>Fires before key is closed.</summary>
    public const long REG_CE_BEFORE_CLOSE_KEY = 16L;

    /// <summary>Fires after key is closed.</summary>
    public const long REG_CE_AFTER_CLOSE_KEY = 32L;

    /// <summary>Fires before key is (marked to be) deleted.</summary>
    public const long REG_CE_BEFORE_DELETE_KEY = 64L;

    /// <summary>Fires after key is (marked to be) deleted.</summary>
    public const long REG_CE_AFTER_DELETE_KEY = 128L;

    /// <summary>Fires before key is renamed.</summary>
    public const long REG_CE_BEFORE_RENAME_KEY = 256L;

    /// <summary>Fires after key is renamed.</summary>
    public const long REG_CE_AFTER_RENAME_KEY = 512L;

    /// <summary>Fires before enumerating subkeys.</summary>
    public const long REG_CE_BEFORE_ENUM_KEY = 1024L;

    /// <summary>Fires after enumerating subkeys.</summary>
    public const long REG_CE_AFTER_ENUM_KEY = 2048L;

    /// <summary>Fires before querying information about the key.</summary>
    public const long REG_CE_BEFORE_QUERY_KEY = 4096L;

    /// <summary>Fires after querying information about the key.</summary>
    public const long REG_CE_AFTER_QUERY_KEY = 8192L;

    /// <summary>Fires before changing information about the key.</summary>
    public const long REG_CE_BEFORE_SET_KEY = 16384L;

    /// <summary>Fires after changing information about the key.</summary>
    public const long REG_CE_AFTER_SET_KEY = 32768L;

    /// <summary>Fires before value is (marked to be) deleted from a key.</summary>
    public const long REG_CE_BEFORE_DELETE_VALUE = 65536L;

    /// <summary>Fires after value is (marked to be) deleted from a key.</summary>
    public const long REG_CE_AFTER_DELETE_VALUE = 131072L;

    /// <summary>Fires before enumerating values inside a key.</summary>
    public const long REG_CE_BEFORE_ENUM_VALUE = 262144L;

    /// <summary>Fires after enumerating values inside a key.</summary>
    public const long REG_CE_AFTER_ENUM_VALUE = 524288L;

    /// <summary>Fires before querying information about a value.</summary>
    public const long REG_CE_BEFORE_QUERY_VALUE = 1048576L;

    /// <summary>Fires after querying information about a value.</summary>
    public const long REG_CE_AFTER_QUERY_VALUE = 2097152L;

    /// <summary>Fires before changing value inside a key.</summary>
    public const long REG_CE_BEFORE_SET_VALUE = 4194304L;

    /// <summary>Fires after changing value inside a key.</summary>
    public const long REG_CE_AFTER_SET_VALUE = 8388608L;

    /// <summary>Enable all events.</summary>
    public const long REG_CE_ALL = -1L;

    /// <summary>Return a string with last write time of the key.</summary>
    public const int REG_KEYFIELD_LASTWRITETIME = 1;

    /// <summary>Return a string with name of the key.</summary>
    public const int REG_KEYFIELD_NAME = 2;

    /// <summary>Return an integer with length of the longest subkey inside the key.</summary>
    public const int REG_KEYFIELD_MAXNAMELENGTH = 4;

    /// <summary>Return a string with class/type name provided when the key was created.</summary>
    public const int REG_KEYFIELD_CLASSNAME = 8;

    /// <summary>Return an integer with length of the longest class/type name provided when any of the subkeys were created.</summary>
    public const int REG_KEYFIELD_MAXCLASSNAMELENGTH = 16;

    /// <summary>Return an integer with number of subkeys in the key.</summary>
    public const int REG_KEYFIELD_SUBKEYS = 32;

    /// <summary>Return an integer with number of values inside the key.</summary>
    public const int REG_KEYFIELD_VALUES = 64;

    /// <summary>Return an integer with maximum length of a value name.</summary>
    public const int REG_KEYFIELD_MAXVALUENAMELENGTH = 128;

    /// <summary>Return an integer with maximum length of a value.</summary>
    public const int REG_KEYFIELD_MAXVALUEDATASIZE = 256;

    /// <summary>Return an integer with virtualization state of the key.</summary>
    public const int REG_KEYFIELD_VIRTUALIZATIONINFO = 512;

    /// <summary>Return the type of the value.</summary>
    public const int REG_VALUEFIELD_TYPE = 1;

    /// <summary>Return the name of the value.</summary>
    public const int REG_VALUEFIELD_NAME = 2;

    /// <summary>Return the data of the value.</summary>
    public const int REG_VALUEFIELD_DATA = 4;

    /// <summary>Value was a "null-terminated string" (REG_SZ).</summary>
    public const int REG_VALUETYPE_SZ = 1;

    /// <summary>Value was a "null-terminated string" with unexpanded references (REG_EXPAND_SZ).</summary>
    public const int REG_VALUETYPE_EXPAND_SZ = 2;

    /// <summary>Value was an arbitrary array of bytes (REG_BINARY).</summary>
    public const int REG_VALUETYPE_BINARY = 3;

    /// <summary>Value was an unsigned integer (REG_DWORD).</summary>
    public const int REG_VALUETYPE_DWORD = 4;

    /// <summary>Value was a sequence of null-terminated strings (REG_MULTI_SZ).</summary>
    public const int REG_VALUETYPE_MULTI_SZ = 7;

    /// <summary>Value was an unsigned 8-byte integer (REG_QWORD).</summary>
    public const int REG_VALUETYPE_QWORD = 11;

    /// <summary>If a driver with the same name is already installed, uninstall that one first.</summary>
    public const int INSTALL_REMOVE_OLD_VERSIONS = 1;

    /// <summary>Do not overwrite driver start mode (manual/automatic) if already installed.</summary>
    public const int INSTALL_KEEP_START_TYPE = 2;

    /// <summary>Pass requests to the driver via the driver stack.</summary>
    public const int INSTALL_REQUESTS_VIA_DRIVER_STACK = 4;

    /// <summary>Always prepare all driver files before uninstalling the old driver.</summary>
    public const int INSTALL_ALWAYS_PREPARE_FILES = 65536;

    /// <summary>Force the application permission check during install operations.</summary>
    public const int INSTALL_FORCE_APP_PERMISSION_CHECK = 131072;

    /// <summary>Force the security checks during install operations.</summary>
    public const int INSTALL_FORCE_SECURITY_CHECKS = 262144;

    /// <summary>Uninstall earlier version of the driver still being used by the system.</summary>
    public const int UNINSTALL_VERSION_PREVIOUS = 1;

    /// <summary>Uninstall current version of the driver still being used by the system.</summary>
    public const int UNINSTALL_VERSION_CURRENT = 2;

    /// <summary>Uninstall all versions of the driver.</summary>
    public const int UNINSTALL_VERSION_ALL = 3;

    /// <summary>Filter not present (not installed).</summary>
    public const int MODULE_STATUS_NOT_PRESENT = 0;

    /// <summary>Filter installed, but it has not yet been attached to any volume.</summary>
    public const int MODULE_STATUS_STOPPED = 1;

    /// <summary>Filter is installed and attached to at least one volume.</summary>
    public const int MODULE_STATUS_RUNNING = 4;

    /// <summary>Indicates whether a file is marked read-only.</summary>
    public const int FILE_SYS_ATTR_READ_ONLY = 1;

    /// <summary>Indicates whether a file is marked hidden.</summary>
    public const int FILE_SYS_ATTR_HIDDEN = 2;

    /// <summary>Indicates whether a file is marked as a system file.</summary>
    public const int FILE_SYS_ATTR_SYSTEM = 4;

    /// <summary>Indicates whether a file is a directory.</summary>
    public const int FILE_SYS_ATTR_DIRECTORY = 16;

    /// <summary>Indicates whether a file is marked to be included in a backup or removal operation.</summary>
    public const int FILE_SYS_ATTR_ARCHIVE = 32;

    /// <summary>Indicates that a file does not have other attributes set. This attribute is valid only when used alone.</summary>
    public const int FILE_SYS_ATTR_NORMAL = 128;

    /// <summary>Indicates that a file is being used for temporary storage.</summary>
    public const int FILE_SYS_ATTR_TEMPORARY = 256;

    /// <summary>Indicates whether a file is a sparse file.</summary>
    public const int FILE_SYS_ATTR_SPARSE_FILE = 512;

    /// <summary>Indicates that a file or directory has an associated reparse point, or a file is a symbolic link.</summary>
    public const int FILE_SYS_ATTR_REPARSE_POINT = 1024;

    /// <summary>Indicates whether a file or directory is compressed. For a file, this means that all of the data in the file is compressed. For a directory, this means that compression is the default for newly created files and subdirectories.</summary>
    public const int FILE_SYS_ATTR_COMPRESSED = 2048;

    /// <summary>Indicates that the data of a file is not available immediately. This attribute indicates that the file data is physically moved to offline storage. This attribute is used by Remote Storage, which is hierarchical storage management software. Applications should not arbitrarily change this attribute.</summary>
    public const int FILE_SYS_ATTR_OFFLINE = 4096;

    /// <summary>Indicates that a file or directory is not to be indexed by the content indexing service.</summary>
    public const int FILE_SYS_ATTR_NOT_CONTENT_INDEXED = 8192;

    /// <summary>Indicates whether a file or directory is encrypted. For a file, this means that all data in the file is encrypted. For a directory, this means that encryption is the default for newly created files and subdirectories.</summary>
    public const int FILE_SYS_ATTR_ENCRYPTED = 16384;

    /// <summary>Indicates a file that is being considered a virtual file.</summary>
    public const int FILE_SYS_ATTR_VIRTUAL = 65536;

    /// <summary>Indicates a file with no full physical representation on the local system; opening it recalls its data.</summary>
    public const int FILE_SYS_ATTR_RECALL_ON_OPEN = 262144;

    /// <summary>For a directory, the right to list the contents of the directory.</summary>
    public const int DESIRED_ACCESS_FILE_LIST_DIRECTORY = 1;

    /// <summary>For a file object, the right to read the contents of the file.</summary>
    public const int DESIRED_ACCESS_FILE_READ_DATA = 1;

    /// <summary>For a directory, the right to create a file in the directory.</summary>
    public const int DESIRED_ACCESS_FILE_ADD_FILE = 2;

    /// <summary>For a file object, the right to write data to the file.</summary>
    public const int DESIRED_ACCESS_FILE_WRITE_DATA = 2;

    /// <summary>For a directory, the right to create a subdirectory.</summary>
    public const int DESIRED_ACCESS_FILE_ADD_SUBDIRECTORY = 4;

    /// <summary>For a file object, the right to append data to the file.</summary>
    public const int DESIRED_ACCESS_FILE_APPEND_DATA = 4;

    /// <summary>For a file or directory, the right to read extended attributes.</summary>
    public const int DESIRED_ACCESS_FILE_READ_EA = 8;

    /// <summary>For a file or directory, the right to write extended attributes.</summary>
    public const int DESIRED_ACCESS_FILE_WRITE_EA = 16;

    /// <summary>For a file, the right to execute the file.</summary>
    public const int DESIRED_ACCESS_FILE_EXECUTE = 32;

    /// <summary>For a directory, the right to delete a directory and all the files it contains, including read-only files.</summary>
    public const int DESIRED_ACCESS_FILE_DELETE_CHILD = 64;

    /// <summary>For a file or directory, the right to read file system attributes.</summary>
    public const int DESIRED_ACCESS_FILE_READ_ATTRIBUTES = 128;

    /// <summary>For a file or directory, the right to write file system attributes.</summary>
    public const int DESIRED_ACCESS_FILE_WRITE_ATTRIBUTES = 256;

    /// <summary>
    /// Value 0x20000, the right to read the security descriptor. The three STANDARD_RIGHTS
    /// constants below share this value.
    /// </summary>
    public const int DESIRED_ACCESS_READ_CONTROL = 131072;

    ///  <summary>
    /// Currently defined to equal READ_CONTROL.
    /// </summary>
    public const int DESIRED_ACCESS_STANDARD_RIGHTS_READ = 131072;

    ///  <summary>
    /// Currently defined to equal READ_CONTROL.
    /// </summary>
    public const int DESIRED_ACCESS_STANDARD_RIGHTS_WRITE = 131072;

    ///  <summary>
    /// Currently defined to equal READ_CONTROL.
    /// </summary>
    public const int DESIRED_ACCESS_STANDARD_RIGHTS_EXECUTE = 131072;

    /// <summary>
    /// Value 0x100000. It is OR-ed into each of the generic rights below.
    /// </summary>
    public const int DESIRED_ACCESS_SYNCHRONIZE = 1048576;

    /// <summary>All possible access rights for a file.</summary>
    public const int DESIRED_ACCESS_FILE_ALL_ACCESS = 2032127;

    /// <summary>Read, READ_CONTROL, and SYNCHRONIZE.</summary>
    public const int DESIRED_ACCESS_FILE_GENERIC_READ = 1179785;

    /// <summary>Write, READ_CONTROL, and SYNCHRONIZE.</summary>
    public const int DESIRED_ACCESS_FILE_GENERIC_WRITE = 1179926;

    /// <summary>Execute, READ_CONTROL, and SYNCHRONIZE.</summary>
    public const int DESIRED_ACCESS_FILE_GENERIC_EXECUTE = 1179808;

    /// <summary>Create a new file only. If the specified file exists, the function fails.</summary>
    public const int FILE_DISPOSITION_CREATE_NEW = 1;

    /// <summary>Create a new file always. If the specified file exists and is writable, the function overwrites the file. If the specified file does not exist, the function creates the file.</summary>
    public const int FILE_DISPOSITION_CREATE_ALWAYS = 2;

    /// <summary>Open a file. The function fails if the file does not exist.</summary>
    public const int FILE_DISPOSITION_OPEN_EXISTING = 3;

    /// <summary>Open a file always. If the specified file exists, the function succeeds. If the file does not exist, the function creates the file as if the disposition were FILE_DISPOSITION_CREATE_NEW.</summary>
    public const int FILE_DISPOSITION_OPEN_ALWAYS = 4;

    /// <summary>Open a file and truncate it so that its size is zero bytes, for file types that support truncation. The calling process must open the file with at least GENERIC_WRITE access. The function fails if the file does not exist.</summary>
    public const int FILE_DISPOSITION_TRUNCATE_EXISTING = 5;

    /// <summary>Allow subsequent open operations to request read access.</summary>
    public const int FILE_SYS_SHARE_READ = 1;

    /// <summary>Allow subsequent open operations to request write access.</summary>
    public const int FILE_SYS_SHARE_WRITE = 2;

    /// <summary>Allow subsequent open operations to request delete access.</summary>
    public const int FILE_SYS_SHARE_DELETE = 4;
}

// CBFSFilter

public class CBFSFilterStream : System.IO.Stream {
    /// <summary>
    /// The wrapper cannot work without a wrapped stream, so a null argument is rejected at
    /// construction rather than on first use.
    /// </summary>
    internal CBFSFilterStream(_pj stream) {
        if (stream == null) {
            throw new CBFSFilterException("Cannot instantiate CBFSFilterStream object (this should never happen).");
        }
        this.stream = stream;
    }
    private _pj stream;
    /// <summary>
    /// The finalizer still releases the wrapped stream when the caller never calls Dispose.
    /// </summary>
    ~CBFSFilterStream() {
        Dispose(false);
    }

    // Stream callbacks

    /** @hidden overrides \c System.IO.Stream. */
    protected override void Dispose(bool disposing) {
        // Runs whatever the disposing flag is, so the finalizer path also disposes the wrapped
        // object. After this, every member that checks ThrowIfClosed throws
        // ObjectDisposedException.
        InternalClose();
        base.Dispose(disposing);
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override bool CanRead {
        get {
            ThrowIfClosed();
            return stream._bI(_Enu0.Readable_pB);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override bool CanSeek {
        get {
            ThrowIfClosed();
            return stream._bI(_Enu0.Seekable_pB);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override bool CanWrite {
        get {
            ThrowIfClosed();
            return stream._bI(_Enu0.Writable_pB);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override long Length {
        get {
            ThrowIfClosed();
            return stream._BJ();
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override long Position {
        // Both accessors go through Seek. On a closed stream they throw ObjectDisposedException,
        // and on a non-seekable stream they throw NotSupportedException, even for a plain read of
        // Position.
        get {
            return Seek(0, System.IO.SeekOrigin.Current);
        }
        set {
            Seek(value, System.IO.SeekOrigin.Begin);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override void SetLength(long value) {
        ThrowIfClosed();
        try {
            stream._gd(value);
        } catch (_ci e) {
            throw new CBFSFilterException(e);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override int Read(byte[] buffer, int offset, int count) {
        ThrowIfClosed();
        // CanRead checks for closure again; the earlier ThrowIfClosed only makes sure the closed
        // case is reported first.
        if (!CanRead) {
            throw new System.NotSupportedException("The stream does not support reading.");
        }
        // Arguments are checked here, so out-of-range values never reach the wrapped stream.
        VerifyRWArgs(buffer, offset, count);
        try {
            return stream._3D(buffer, offset, count);
        } catch (_ci e) {
            throw new CBFSFilterException(e);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override void Write(byte[] buffer, int offset, int count) {
        ThrowIfClosed();
        if (!CanWrite) {
            throw new System.NotSupportedException("The stream does not support writing.");
        }
        VerifyRWArgs(buffer, offset, count);
        try {
            stream._VD(buffer, offset, count);
        } catch (_ci e) {
            throw new CBFSFilterException(e);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override long Seek(long offset, System.IO.SeekOrigin origin) {
        ThrowIfClosed();
        if (!CanSeek) {
            throw new System.NotSupportedException("The stream does not support seeking.");
        }
        try {
            // Passes the numeric SeekOrigin value through unchanged: Begin is 0, Current is 1, End
            // is 2.
            return stream._qK(offset, (int) origin);
        } catch (_ci e) {
            throw new CBFSFilterException(e);
        }
    }

    /** @hidden overrides \c System.IO.Stream. */
    public override void Flush() {
        ThrowIfClosed();
        try {
            // Flush has no capability check; only closure and wrapped-stream errors can make it
            // fail.
            stream._5c();
        } catch (_ci e) {
            throw new CBFSFilterException(e);
        }
    }

    /// <summary>
    /// The null check makes repeated Dispose calls, such as an explicit Dispose followed by the
    /// finalizer, harmless. Setting the field to null is the closed marker that ThrowIfClosed
    /// relies on.
    /// </summary>
    private void InternalClose() {
        if (stream != null) {
            stream.Dispose();
            stream = null;
        }
    }

    /// <summary>
    /// Each public member calls this first, so a disposed stream fails with ObjectDisposedException
    /// rather than a NullReferenceException.
    /// </summary>
    private void ThrowIfClosed() {
        if (stream == null) {
            throw new System.ObjectDisposedException(null, "The stream has already been closed.");
        }
    }

    private void VerifyRWArgs(byte[] buffer, int offset, int count) {
        if (buffer == null) {
            throw new System.ArgumentNullException("Buffer must not be null.");
        }
        if (offset < 0) {
            throw new System.ArgumentOutOfRangeException("Offset must be greater than or equal to 0.");
        }
        if (count < 0) {
            throw new System.ArgumentOutOfRangeException("Count must be greater than or equal to 0.");
        }
        // Example: buffer length 10, offset 8, count 3 gives 11 > 10, which is rejected. Offset 7
        // with count 3 gives exactly 10, which is accepted.
        if (offset + count > buffer.Length) {
            throw new System.ArgumentException("The sum of offset and count must be less than or equal to buffer.Length.");
        }
    }
}

public class CBFSFilterException : System.Exception {
    /// <summary>
    /// Walks down the InnerException chain past every _ci wrapper and returns the first exception
    /// that is not a _ci, or null if the chain ends first. Because of this, InnerException of a
    /// CBFSFilterException is never a _ci.
    /// </summary>
    private static System.Exception GetOriginalException(System.Exception e) {
        for (; e != null && e is _ci; e = e.InnerException) {
        }
        return e;
    }
    /// <summary>
    /// -1 means no error code was supplied, as with the parameterless and message-only
    /// constructors.
    /// </summary>
    private int code = -1;

    /** @hidden Constructs a new \c CBFSFilterException instance w/o a message and exception. */
    public CBFSFilterException() {}

    /** @hidden @param msg The exception message. */
    public CBFSFilterException(System.String msg)
        : this(msg, null) {}

    /// <summary>
    /// Both the message and the code come from e, and e itself is stripped from the inner-exception
    /// chain by GetOriginalException.
    /// </summary>
    internal CBFSFilterException(_ci e)
        : this(e._YB(), e) {}

    /// <summary>Performs class initialization.</summary>
    /// <param name="msg">The exception message.</param>
    /// <param name="e">The original System.Exception that should be wrapped.</param>
    public CBFSFilterException(System.String msg, System.Exception e)
        : base(msg, GetOriginalException(e)) {
        // The code comes only from the exception passed in directly, not from the unwrapped inner
        // one. It stays -1 when e is null or is not a _ci.
        if (e != null && e is _ci) {
            code = ((_ci) e)._cg();
        }
    }
    /// <summary>The code associated with this error.</summary>
    public int Code {
        get {
            return code;
        }
    }
}

/// <summary>CBFSFilter Cbfilter Exception.</summary>
public class CBFSFilterCbfilterException : CBFSFilterException {
    /** @hidden Constructs a new \c CBFSFilterCbfilterException instance w/o a message and exception. */
    public CBFSFilterCbfilterException() : base() {}

    /** @hidden @param msg The exception message. */
    public CBFSFilterCbfilterException(System.String msg)
        : base(msg) {}

    /** @hidden @param msg The exception message. */
    /** @hidden @param e The original exception (e.g. System.IO.IOException), if any. */
    public CBFSFilterCbfilterException(System.String msg, System.Exception e)
        : base(msg, e) {}

    /// <summary>
    /// Routes through the base _ci constructor, so Code and the message are filled the same way as
    /// for CBFSFilterException.
    /// </summary>
    internal CBFSFilterCbfilterException(_ci e) : base(e) {}
}
// CBFSFilter ends

// CbfilterAfterCanFileBeDeletedEventArgs
public class CbfilterAfterCanFileBeDeletedEventArgs : System.EventArgs {
    /// <summary>
    /// Filled in alongside the other internal fields; it has no public accessor.
    /// </summary>
    internal string Charset;
    /// <summary>Full name of file to be deleted (with volume name). </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>Deletion status reported by the driver.</summary>
    public bool CanDelete { get {
        return _CanDelete;
    }}
    internal bool _CanDelete;
    /// <summary>Status of the operation. The handler may set it to report an alternative result. </summary>
    public int Status { get {
        return _Status;
    }
    set {
        _Status = value;
    }}
    /// <summary>
    /// Only Status, the contexts and ResultCode have setters. FileName and CanDelete are read-only
    /// to the handler.
    /// </summary>
    internal int _Status;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    /// <summary>
    /// Zero means no context has been attached. A handler can store a value here for later events
    /// on the same file.
    /// </summary>
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterCanFileBeDeletedEventArgs ends

// CbfilterAfterCleanupFileEventArgs
public class CbfilterAfterCleanupFileEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of cleaned up file (with volume name). </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterCleanupFileEventArgs ends

// CbfilterAfterCloseEnumerationEventArgs
public class CbfilterAfterCloseEnumerationEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>The directory being closed. </summary>
    public string DirectoryName { get {
        return _DirectoryName;
    }}
    internal string _DirectoryName;
    /// <summary>Per enumeration context. Optional context information associated with the directory enumeration operation.</summary>
    public System.IntPtr EnumerationContext { get {
        return _EnumerationContext;
    }}
    internal System.IntPtr _EnumerationContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterCloseEnumerationEventArgs ends

// CbfilterAfterCloseFileEventArgs
public class CbfilterAfterCloseFileEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of the closed file (with the volume name). </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterCloseFileEventArgs ends

// CbfilterAfterCreateFileEventArgs
public class CbfilterAfterCreateFileEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of file or directory being opened or created (with the volume name). </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>Access rights required by the file object. </summary>
    public int DesiredAccess { get {
        return _DesiredAccess;
    }}
    internal int _DesiredAccess;
    /// <summary>The attributes of the file. This parameter is ignored if no file is created.</summary>
    public int Attributes { get {
        return _Attributes;
    }}
    internal int _Attributes;
    /// <summary>The requested sharing mode of the file. Zero requests exclusive access.</summary>
    public int ShareMode { get {
        return _ShareMode;
    }}
    internal int _ShareMode;
    /// <summary>The options (flags) requested for the file.</summary>
    public int Options { get {
        return _Options;
    }}
    internal int _Options;
    /// <summary>Requested disposition mode for open operation.</summary>
    public int CreateDisposition { get {
        return _CreateDisposition;
    }}
    internal int _CreateDisposition;
    /// <summary>Status of the operation. The handler may set it to report an alternative result. </summary>
    public int Status { get {
        return _Status;
    }
    set {
        _Status = value;
    }}
    internal int _Status;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterCreateFileEventArgs ends

// CbfilterAfterCreateHardLinkEventArgs
public class CbfilterAfterCreateHardLinkEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of the existing file or directory (with volume name) for which the hard link is being requested. </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>The name of the hard link. </summary>
    public string LinkName { get {
        return _LinkName;
    }}
    internal string _LinkName;
    /// <summary>Status of the operation. The handler may set it to report an alternative result. </summary>
    public int Status { get {
        return _Status;
    }
    set {
        _Status = value;
    }}
    internal int _Status;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterCreateHardLinkEventArgs ends

// CbfilterAfterDeleteFileEventArgs
public class CbfilterAfterDeleteFileEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of the deleted file (with the volume name). </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterDeleteFileEventArgs ends

// CbfilterAfterEnumerateDirectoryEventArgs
public class CbfilterAfterEnumerateDirectoryEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>The name of the directory where the files are to be enumerated (with the volume name). </summary>
    public string DirectoryName { get {
        return _DirectoryName;
    }}
    internal string _DirectoryName;
    /// <summary>The name of the enumerated directory entry. </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>The time when the entry was created. </summary>
    public System.DateTime CreationTime { get {
        return _CreationTime;
    }
    set {
        _CreationTime  = value;
    }}
    /// <summary>
    /// The default is file-time zero, not DateTime.MinValue, so an unset time still converts to a
    /// valid FILETIME.
    /// </summary>
    internal System.DateTime _CreationTime  = System.DateTime.FromFileTimeUtc(0);
    /// <summary>The time when the entry was last accessed. </summary>
    public System.DateTime LastAccessTime { get {
        return _LastAccessTime;
    }
    set {
        _LastAccessTime  = value;
    }}
    internal System.DateTime _LastAccessTime  = System.DateTime.FromFileTimeUtc(0);
    /// <summary>The time when the entry was last written to. </summary>
    public System.DateTime LastWriteTime { get {
        return _LastWriteTime;
    }
    set {
        _LastWriteTime  = value;
    }}
    internal System.DateTime _LastWriteTime  = System.DateTime.FromFileTimeUtc(0);
    /// <summary>The time when the entry was last changed. </summary>
    public System.DateTime ChangeTime { get {
        return _ChangeTime;
    }
    set {
        _ChangeTime  = value;
    }}
    internal System.DateTime _ChangeTime  = System.DateTime.FromFileTimeUtc(0);
    /// <summary>The file size (in bytes). </summary>
    public long Size { get {
        return _Size;
    }
    set {
        _Size  = value;
    }}
    /// <summary>
    /// Unlike the names, the entry's size, times, id and attributes have setters, so a handler can
    /// change what the enumeration reports.
    /// </summary>
    internal long _Size ;
    /// <summary>The size of the space allocated for the file (in bytes). </summary>
    public long AllocationSize { get {
        return _AllocationSize;
    }
    set {
        _AllocationSize  = value;
    }}
    internal long _AllocationSize;
    /// <summary>A number that identifies the file. </summary>
    public long FileId { get {
        return _FileId;
    }
    set {
        _FileId  = value;
    }}
    internal long _FileId ;
    /// <summary>The file attributes. </summary>
    public int Attributes { get {
        return _Attributes;
    }
    set {
        _Attributes  = value;
    }}
    internal int _Attributes ;
    /// <summary>Status of the operation. The handler may set it to report an alternative result. </summary>
    public int Status { get {
        return _Status;
    }
    set {
        _Status = value;
    }}
    internal int _Status;
    /// <summary>Per directory context. Optional context information associated with the specified directory name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr DirectoryContext { get {
        return _DirectoryContext;
    }
    set {
        _DirectoryContext = value;
    }}
    internal System.IntPtr _DirectoryContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>Per enumeration context. Optional context information associated with the specified directory enumeration operation. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr EnumerationContext { get {
        return _EnumerationContext;
    }
    set {
        _EnumerationContext = value;
    }}
    internal System.IntPtr _EnumerationContext = System.IntPtr.Zero;
    /// <summary>Indicates whether the request is to be processed further. </summary>
    public bool ProcessRequest { get {
        return _ProcessRequest;
    }
    set {
        _ProcessRequest = value;
    }}
    /// <summary>
    /// Defaults to false when nothing assigns it.
    /// </summary>
    internal bool _ProcessRequest;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterEnumerateDirectoryEventArgs ends

// CbfilterAfterFilterAttachToVolumeEventArgs
public class CbfilterAfterFilterAttachToVolumeEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>The name of the volume that was mounted (being attached to). </summary>
    public string VolumeName { get {
        return _VolumeName;
    }}
    internal string _VolumeName;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterFilterAttachToVolumeEventArgs ends

// CbfilterAfterFilterDetachFromVolumeEventArgs
public class CbfilterAfterFilterDetachFromVolumeEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>The name of the volume that was unmounted (being detached from). </summary>
    public string VolumeName { get {
        return _VolumeName;
    }}
    internal string _VolumeName;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterFilterDetachFromVolumeEventArgs ends

// CbfilterAfterFsctlEventArgs
public class CbfilterAfterFsctlEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of file handle (with volume name) that has been used to perform FS control request. </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>The control code for the operation. </summary>
    public int FsControlCode { get {
        return _FsControlCode;
    }}
    internal int _FsControlCode;
    /// <summary>A \c System.IntPtr to a buffer that contains the data required to perform the operation. </summary>
    public System.IntPtr InBuffer { get {
        return _InBuffer;
    }}
    /// <summary>
    /// The handler gets only the raw pointers and lengths; it must stay within InBufferLength and
    /// OutBufferLength when touching these buffers.
    /// </summary>
    internal System.IntPtr _InBuffer = System.IntPtr.Zero;
    /// <summary>The size of the buffer pointed to by \c InBuffer, in bytes. </summary>
    public int InBufferLength { get {
        return _InBufferLength;
    }}
    internal int _InBufferLength;
    /// <summary>The number of valid bytes in \c InBuffer. </summary>
    public int InBufferValidBytes { get {
        return _InBufferValidBytes;
    }}
    internal int _InBufferValidBytes;
    /// <summary>A \c System.IntPtr to a buffer that receives the operation's output data. </summary>
    public System.IntPtr OutBuffer { get {
        return _OutBuffer;
    }}
    internal System.IntPtr _OutBuffer = System.IntPtr.Zero;
    /// <summary>The size of the output buffer, in bytes. </summary>
    public int OutBufferLength { get {
        return _OutBufferLength;
    }}
    internal int _OutBufferLength;
    /// <summary>The number of valid bytes in \c OutBuffer. </summary>
    public int OutBufferValidBytes { get {
        return _OutBufferValidBytes;
    }
    set {
        _OutBufferValidBytes = value;
    }}
    /// <summary>
    /// The only writable buffer field. It reports how many bytes of OutBuffer the handler filled,
    /// and should not exceed OutBufferLength.
    /// </summary>
    internal int _OutBufferValidBytes;
    /// <summary>Status of the operation. The handler may set it to report an alternative result. </summary>
    public int Status { get {
        return _Status;
    }
    set {
        _Status = value;
    }}
    internal int _Status;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterFsctlEventArgs ends

// CbfilterAfterGetFileSecurityEventArgs
public class CbfilterAfterGetFileSecurityEventArgs : System.EventArgs {
    internal string Charset;
    /// <summary>Full name of file or directory being retrieved (with volume name). </summary>
    public string FileName { get {
        return _FileName;
    }}
    internal string _FileName;
    /// <summary>A value that identifies the contents of the security descriptor pointed to by the \c SecurityDescriptor parameter. </summary>
    public int SecurityInformation { get {
        return _SecurityInformation;
    }}
    internal int _SecurityInformation;
    /// <summary>A \c System.IntPtr to a buffer that receives a copy of the security descriptor for the file or directory. </summary>
    public System.IntPtr SecurityDescriptor { get {
        return _SecurityDescriptor;
    }}
    /// <summary>
    /// The handler writes into this buffer directly, up to Length bytes.
    /// </summary>
    internal System.IntPtr _SecurityDescriptor = System.IntPtr.Zero;
    /// <summary>The size of the \c SecurityDescriptor buffer, in bytes. </summary>
    public int Length { get {
        return _Length;
    }}
    internal int _Length;
    /// <summary>The size needed for the security descriptor. </summary>
    public int LengthNeeded { get {
        return _LengthNeeded;
    }
    set {
        _LengthNeeded = value;
    }}
    /// <summary>
    /// Settable so a handler can report the size it needs when Length is too small for the
    /// descriptor.
    /// </summary>
    internal int _LengthNeeded;
    /// <summary>Status of the operation. The handler may set it to report an alternative result. </summary>
    public int Status { get {
        return _Status;
    }
    set {
        _Status = value;
    }}
    internal int _Status;
    /// <summary>Per file context. Optional context information associated with file name. </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr FileContext { get {
        return _FileContext;
    }
    set {
        _FileContext = value;
    }}
    internal System.IntPtr _FileContext = System.IntPtr.Zero;
    /// <summary>Per open handle context. Optional context information associated with the specific kernel handle (kernel open session). </summary>
    /// <value>Default value is \c IntPtr.Zero</value>
    public System.IntPtr HandleContext { get {
        return _HandleContext;
    }
    set {
        _HandleContext = value;
    }}
    internal System.IntPtr _HandleContext = System.IntPtr.Zero;
    /// <summary>NTSTATUS-based extended error code. </summary>
    /// <remarks>
    /// <para>This field serves as an optional extended error code. It can be used to provide additional info about the result of processing.</para>
    /// </remarks>
    public int ResultCode { get {
        return _ResultCode;
    }
    set {
        _ResultCode = value;
    }}
    internal int _ResultCode;
}
// CbfilterAfterGetFileSecurityEventArgs ends
}
