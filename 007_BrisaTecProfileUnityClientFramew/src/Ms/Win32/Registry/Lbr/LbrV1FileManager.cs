/*
 * Moves registry data between the live registry and a binary archive format. Export gathers
 * entries through ReadFromRegistry, which adds the included trees, keys and values and then strips
 * exclusions and duplicates. It hands them to LbrWriter, which writes a 16-byte header and
 * length-prefixed entries through a hashing stream and returns the hash as text. Import and both
 * List overloads copy an archive file into memory and parse it with LbrReader. Import then replays
 * the entries into the registry through LbrV1NativeApi, while List either returns them or prints
 * one text line per entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
	// ReSharper disable once InconsistentNaming
	internal class LbrV1FileManager : ILbrV1FileManager
	{
        /// <summary>
        /// Each export asks this provider for a new HashAlgorithm, so no hash state carries over
        /// from one call to the next.
        /// </summary>
        private readonly IFipsCompliantHashAlgorithmProvider _fipsComplicantHashAlgorithmProvider;

		public LbrV1FileManager( IFipsCompliantHashAlgorithmProvider fipsComplicantHashAlgorithmProvider )
		{
			_fipsComplicantHashAlgorithmProvider = fipsComplicantHashAlgorithmProvider;
		}

		/// <summary>
		/// Reads every entry before touching the registry, then applies them in reverse file order.
		/// rootKey, subKey and registryKeyHandle carry the currently open key from one entry to the
		/// next. CreateKey sets them for a new key, WriteBinary receives them by reference, and the
		/// handle is closed before it is replaced and once more after the loop.
		/// </summary>
		public void Import( string file )
		{
			List<LbrV1KeyValue> registryBinaryValues;
			using( MemoryStream memoryStream = new MemoryStream() )
			{
				using( Stream reader = File.OpenRead( file ) )
				{
					// The file is copied in 32 KB chunks. Read may return fewer bytes than asked
					// for, so only numRead bytes are written each time.
					byte[] buffer = new byte[ 32768 ];
					int numRead;
					while( ( numRead = reader.Read( buffer, 0, buffer.Length ) ) > 0 )
					{
						memoryStream.Write( buffer, 0, numRead );
					}
				}
				memoryStream.Position = 0;
				registryBinaryValues = new LbrReader().Read( memoryStream );
			}

			if( registryBinaryValues != null )
			{
				registryBinaryValues.Reverse();
				LbrV1NativeApi.RootKey rootKey = LbrV1NativeApi.RootKey.HKEY_DYN_DATA;
				string subKey = null;
				UIntPtr registryKeyHandle = UIntPtr.Zero;
				foreach( LbrV1KeyValue registryBinaryValue in registryBinaryValues )
				{
					if( registryBinaryValue.IsKey )
					{
						// Keys that already exist are left as they are and the current handle
						// stays open; only missing keys are created.
						if( !LbrV1NativeApi.KeyExists( registryBinaryValue.KeyName ) )
						{
							if( registryKeyHandle != UIntPtr.Zero )
							{
								LbrV1NativeApi.RegCloseKey( registryKeyHandle );
							}
							LbrV1NativeApi.CreateKey( registryBinaryValue.KeyName, out rootKey, out subKey, ref registryKeyHandle, false );
						}
					}
					else
					{
						byte[] value = registryBinaryValue.Value;
						// Value entries carry their full key name, so they do not depend on which
						// key was created last. The open-key state is passed by reference, so the
						// call may change it for later entries.
						LbrV1NativeApi.WriteBinary( registryBinaryValue.KeyName, registryBinaryValue.ValueName, registryBinaryValue.RegistryValueType, ref value, ref rootKey, ref subKey, ref registryKeyHandle );
					}
				}
				// Closes whatever key the last CreateKey or WriteBinary left open.
				if( registryKeyHandle != UIntPtr.Zero )
				{
					LbrV1NativeApi.RegCloseKey( registryKeyHandle );
				}
			}
		}

		/// <summary>
		/// Prints the archive instead of importing it; the registry is not touched.
		/// </summary>
		public void List( string file, bool abbreviate, StreamWriter outStreamWriter )
		{
			using( MemoryStream memoryStream = new MemoryStream() )
			{
				using( Stream reader = File.OpenRead( file ) )
				{
					byte[] buffer = new byte[ 32768 ];
					int numRead;
					while( ( numRead = reader.Read( buffer, 0, buffer.Length ) ) > 0 )
					{
						memoryStream.Write( buffer, 0, numRead );
					}
				}
				memoryStream.Position = 0;
				new LbrReader().List( memoryStream, abbreviate, outStreamWriter );
			}
		}

		/// <summary>
		/// Returns the parsed entries in file order without applying them.
		/// </summary>
		public List<LbrV1KeyValue> List( string file )
		{
			using( MemoryStream memoryStream = new MemoryStream() )
			{
				using( Stream reader = File.OpenRead( file ) )
				{
					byte[] buffer = new byte[ 32768 ];
					int numRead;
					while( ( numRead = reader.Read( buffer, 0, buffer.Length ) ) > 0 )
					{
						memoryStream.Write( buffer, 0, numRead );
					}
				}
				memoryStream.Position = 0;
				return new LbrReader().Read( memoryStream );
			}
		}

        /// <summary>
        /// When the filters leave no entries, this returns false with hash null before any file is
        /// opened, so no archive is created or truncated in that case.
        /// </summary>
        public bool Export( IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
            IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude,
            string file, out string hash )
        {
            hash = null;
            List<LbrV1KeyValue> registryBinaryValues = ReadFromRegistry(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude);

            if (registryBinaryValues.Count == 0)
            {
                return false;
            }

            new LbrWriter().Write(registryBinaryValues, file, _fipsComplicantHashAlgorithmProvider.CreateInstance(), out hash);
            return true;
        }

        /// <summary>
        /// Same contract as the file overload, but the bytes go to a stream the caller supplies.
        /// </summary>
        public bool Export( IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
            IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude,
            Stream stream, out string hash )
        {
            hash = null;
            List<LbrV1KeyValue> registryBinaryValues = ReadFromRegistry(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude);

            if (registryBinaryValues.Count == 0)
            {
                return false;
            }

            new LbrWriter().Write(registryBinaryValues, stream, _fipsComplicantHashAlgorithmProvider.CreateInstance(), out hash);
            return true;
        }

		/// <summary>
		/// Works in a fixed order: includes first, then exclusions, then duplicate removal, so an
		/// exclusion beats any include that matched the same entry. A null filter list skips its
		/// step. If all include lists are null or empty, the result is empty and Export returns
		/// false.
		/// </summary>
		internal static List<LbrV1KeyValue> ReadFromRegistry( IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
			IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude )
		{
			List<LbrV1KeyValue> registryBinaryValues = new List<LbrV1KeyValue>();
			if( treesToInclude != null )
			{
				foreach( string treeToInclude in treesToInclude )
				{
					// The last argument is true for trees and false for single keys; the same
					// enumeration handles both.
					LbrV1NativeApi.EnumKeysAndValues( treeToInclude, registryBinaryValues, true );
				}
			}
			if( keysToInclude != null )
			{
				foreach( string keyToInclude in keysToInclude )
				{
					LbrV1NativeApi.EnumKeysAndValues( keyToInclude, registryBinaryValues, false );
				}
			}
			if( valuesToInclude != null )
			{
				// Values that EnumValue cannot resolve come back null and are dropped here.
				registryBinaryValues.AddRange( valuesToInclude.Select( LbrV1NativeApi.EnumValue ).Where( registryBinaryValue => registryBinaryValue != null ) );
			}
			if( treesToExclude != null )
			{
				foreach( string treeToExclude in treesToExclude )
				{
					// Tree exclusion is a case-insensitive match of whole path segments on the key
					// name. For example, "Software\A" removes "HKCU\Software\A\C" but not "HKCU\Software\AB\C".
					registryBinaryValues.RemoveAll( x => ( "\\" + x.KeyName.ToLowerInvariant() + "\\" ).Contains( "\\" + treeToExclude.ToLowerInvariant().Trim( '\\' ) + "\\" ) );
				}
			}
			if( keysToExclude != null )
			{
				foreach( string keyToExclude in keysToExclude )
				{
					// Matches the whole key name exactly, ignoring case. It removes the key entry
					// and every value entry stored under that name, but not entries of its
					// subkeys.
					registryBinaryValues.RemoveAll( x => string.Equals( x.KeyName, keyToExclude, StringComparison.InvariantCultureIgnoreCase ) );
				}
			}
			if( valuesToExclude != null )
			{
				foreach( string valueToExclude in valuesToExclude )
				{
					string key;
					string value;
					LbrV1NativeApi.SplitKeyValue( valueToExclude, out key, out value );

					// Only value entries can match, because entries with a null ValueName fail the
					// null check. Both the key name and the value name are compared ignoring case.
					registryBinaryValues.RemoveAll( x => x.KeyName.ToLowerInvariant() == key.ToLowerInvariant() && x.ValueName != null && x.ValueName.ToLowerInvariant() == value.ToLowerInvariant() );
				}
			}
            // Removes duplicates that overlapping includes produce, keeping the first entry for
            // each KeyName, ValueName and type; GroupBy keeps first-seen order. This comparison is
            // case-sensitive, unlike the exclusions, so names that differ only in case both stay.
            registryBinaryValues = registryBinaryValues.GroupBy( x => new {x.KeyName, x.ValueName, x.RegistryValueType} ).Select(grp => grp.First()).ToList();

			return registryBinaryValues;
		}

		internal class LbrReader
		{
			/// <summary>
			/// Each line holds the key name, value name, type and rendered data, separated by
			/// spaces. Disposing the BinaryReader also closes inStream.
			/// </summary>
			public void List( Stream inStream, bool abbreviate, StreamWriter outStreamWriter )
			{
				using( BinaryReader binaryReader = new BinaryReader( inStream ) )
				{
					// The first 16 bytes are the header that WriteHeader produces; they are
					// skipped without being checked.
					inStream.Position = 16;
					// Parsing stops once PeekChar reports no more data.
					while( binaryReader.PeekChar() != -1 )
					{
						LbrV1KeyValue registryEntry = ReadEntry( binaryReader );
						outStreamWriter.Write( registryEntry.KeyName );
						outStreamWriter.Write( " " );
						outStreamWriter.Write( registryEntry.ValueName );
						outStreamWriter.Write( " " );
						outStreamWriter.Write( registryEntry.RegistryValueType );
						outStreamWriter.Write( " " );
						RegistryBinaryToString( registryEntry.Value, registryEntry.RegistryValueType, abbreviate, outStreamWriter );
						outStreamWriter.WriteLine( "" );
					}
				}
			}

			private static void RegistryBinaryToString( byte[] value, RegistryValueType registryValueType, bool abbreviate, StreamWriter outStreamWriter )
			{
				switch( registryValueType )
				{
					case RegistryValueType.RegNone:
					case RegistryValueType.RegSz:	//	0000001   values of type RegSz are null-terminated Unicode strings
					case RegistryValueType.RegExpandSz:
					{
						// Decodes UTF-16 and drops every NUL, so the terminator and any padding
						// disappear.
						outStreamWriter.Write( Encoding.Unicode.GetString( value ).Replace( "\x0000", "" ).Trim() );
						break;
					}

					case RegistryValueType.RegBinary:	// 0000003   values of type RegBinary are meant to be handled by an application that is aware of the meaning of the data types being used
					{
						if( abbreviate )
						{
							// Abbreviated output shows at most the first 10 bytes, each as two hex
							// digits followed by a space.
							for( int index = 0; index < value.Length && index < 10; index++ )
							{
								outStreamWriter.Write( "{0:X2} ", value[ index ] );
							}
						}
						else
						{
							foreach( byte val in value )
							{
								outStreamWriter.Write( "{0:X2} ", val );
							}
						}
						break;
					}

					case RegistryValueType.RegDword:	//	0000004   Binary data in little-endian order
					{
						// Converts the first four bytes in machine order; on a little-endian
						// machine the bytes 01 00 00 00 print as 1.
						outStreamWriter.Write( BitConverter.ToUInt32( value, 0 ).ToString( CultureInfo.InvariantCulture ) );
						break;
					}

					case RegistryValueType.RegDwordBigEndian:	//	0000005   Binary data in big-endian order
					{
						// Reversing puts big-endian bytes into little-endian order first. For
						// example, 00 00 00 01 becomes 01 00 00 00 and prints 1 on a little-endian
						// machine. The reversal changes the entry's own array.
						Array.Reverse( value );
						outStreamWriter.Write( BitConverter.ToUInt32( value, 0 ).ToString( CultureInfo.InvariantCulture ) );
						break;
					}

					case RegistryValueType.RegMultiSz:	//	0000007   The data is a sequence of Unicode NULL terminated strings, with an additional NULL terminator after the last string.
					{
						// NULs between strings become spaces and trailing ones are trimmed. So
						// "a", NUL, "b", NUL, NUL prints as "a b".
						outStreamWriter.Write( Encoding.Unicode.GetString( value ).Replace( "\x0000", " " ).Trim() );
						break;
					}

					case RegistryValueType.RegLink:	//	0000006   The data for a registry key that has a symbolic link as its value.
					case RegistryValueType.RegResourceList:	//	0000008   Resource list in the resource map
					case RegistryValueType.RegFullResourceDescriptor:	//	0000009   Resource list in the hardware description
					case RegistryValueType.RegResourceRequirementsList:	//	000000a   Resource requirements list
					{
						outStreamWriter.Write( Encoding.Unicode.GetString( value ).Replace( "\x0000", "" ).Trim() );
						break;
					}

					case RegistryValueType.RegQwordLittleEndian:	//	000000b   QWORD (64 bit) integer in little endien format
					{
						outStreamWriter.Write( BitConverter.ToUInt64( value, 0 ).ToString( CultureInfo.InvariantCulture ) );
						break;
					}

					default:
					{
						// Any other type throws, which ends the listing part way through.
						throw new Exception( "unexpected registryValueType " + registryValueType );
					}
				}
			}

			/// <summary>
			/// Disposing the BinaryReader closes the given stream as well. Every caller in this
			/// file passes a MemoryStream that it disposes anyway.
			/// </summary>
			public List<LbrV1KeyValue> Read( Stream stream )
			{
				List<LbrV1KeyValue> registryBinaryValues = new List<LbrV1KeyValue>();
				using( BinaryReader binaryReader = new BinaryReader( stream ) )
				{
					stream.Position = 16;
					while( binaryReader.PeekChar() != -1 )
					{
						registryBinaryValues.Add( ReadEntry( binaryReader ) );
					}
				}
				return registryBinaryValues;
			}

			/// <summary>
			/// Reads the fields in the same order WriteEntry writes them: type byte, IsKey byte,
			/// Int16 byte length and UTF-16 key name, Int16 length and value name, then Int32
			/// length and data. A value name written as null comes back as an empty string, and
			/// null data comes back as an empty array.
			/// </summary>
			private LbrV1KeyValue ReadEntry( BinaryReader binaryReader )
			{
				LbrV1KeyValue registryBinaryValue = new LbrV1KeyValue
				{
					RegistryValueType = ( RegistryValueType ) binaryReader.ReadByte(),
					IsKey = binaryReader.ReadBoolean()
				};

				short keyNameLength = binaryReader.ReadInt16();
				byte[] keyName = binaryReader.ReadBytes( keyNameLength );
				string key = Encoding.Unicode.GetString( keyName );
				registryBinaryValue.KeyName = key;

				short valueNameLength = binaryReader.ReadInt16();
				byte[] valueName = binaryReader.ReadBytes( valueNameLength );
				string value = Encoding.Unicode.GetString( valueName );
				registryBinaryValue.ValueName = value;

				int valuelength = binaryReader.ReadInt32();
				byte[] valueBytes = binaryReader.ReadBytes( valuelength );
				registryBinaryValue.Value = valueBytes;

				return registryBinaryValue;
			}
		}

		internal class LbrWriter
		{
			/// <summary>
			/// With no entries, nothing is written and md5 stays null. Otherwise the header and
			/// each entry pass through HashStream, so the hash covers exactly the bytes written. It
			/// is read from hashAlgorithm only after both writers are disposed.
			/// </summary>
			public void Write( List<LbrV1KeyValue> registryBinaryValues, Stream stream, HashAlgorithm hashAlgorithm, out string md5 )
			{
				md5 = null;
				if( registryBinaryValues.Count == 0 )
				{
					return;
				}

				using( HashStream hashStream = new HashStream( stream, hashAlgorithm, false, false ) )
				{
					using( BinaryWriter binaryWriter = new BinaryWriter( hashStream ) )
					{
						WriteHeader( binaryWriter );
						foreach( LbrV1KeyValue registryEntry in registryBinaryValues )
						{
							WriteEntry( registryEntry, binaryWriter );
						}
					}
				}

				md5 = HashManager.ToString( hashAlgorithm.Hash );
			}

			public void Write( List<LbrV1KeyValue> registryBinaryValues, string archiveFile, HashAlgorithm hashAlgorithm, out string md5 )
			{
				md5 = null;
				if( registryBinaryValues.Count == 0 )
				{
					return;
				}

				// FileMode.Create replaces any existing file at that path.
				using( FileStream fileStream = new FileStream( archiveFile, FileMode.Create, FileAccess.Write ) )
				{
					Write( registryBinaryValues, fileStream, hashAlgorithm, out md5 );
				}
			}

            //local header hex bytes:
            //0F 46 08 4E 1C 01
            // '.F.N..'
            private static void WriteHeader( BinaryWriter binaryWriter )
			{
				// The six header bytes are copied into a zeroed 16-byte array, so the header is
				// always 16 bytes, the offset where LbrReader starts parsing.
				byte[] bytes = BitConverter2.HexToBytes("0F-46-08-4E-1C-01");
                var bytesPadded = new byte[16];
                Array.Copy(bytes, bytesPadded, System.Math.Min(16, bytes.Length));
                binaryWriter.Write(bytesPadded);
			}

			/// <summary>
			/// A key entry named HKCU with no value name and no data takes 1 + 1 + 2 + 8 + 2 + 4 =
			/// 18 bytes. These are the type, IsKey, key length, four UTF-16 characters, value-name
			/// length and data length.
			/// </summary>
			private static void WriteEntry( LbrV1KeyValue registryEntry, BinaryWriter binaryWriter )
			{
				binaryWriter.Write( ( byte ) registryEntry.RegistryValueType );
				binaryWriter.Write( registryEntry.IsKey );

				byte[] keyName = Encoding.Unicode.GetBytes( registryEntry.KeyName );
				// Lengths count bytes, not characters, so a name of n characters stores 2n as its
				// length.
				short keyNameLength = ( short ) keyName.Length;
				binaryWriter.Write( keyNameLength );
				binaryWriter.Write( keyName );

				if( registryEntry.ValueName == null )
				{
					// A null value name is written as length zero, which reads back as an empty
					// string.
					binaryWriter.Write( ( short ) 0 );
					binaryWriter.Write( new byte[] { } );
				}
				else
				{
					byte[] valueName = Encoding.Unicode.GetBytes( registryEntry.ValueName );
					short valueNameLength = ( short ) valueName.Length;
					binaryWriter.Write( valueNameLength );
					binaryWriter.Write( valueName );
				}

				if( registryEntry.Value == null )
				{
					// Writes an Int32 zero, matching the four-byte data length that ReadEntry
					// expects.
					binaryWriter.Write( 0 );
					binaryWriter.Write( new byte[] { } );
				}
				else
				{
					binaryWriter.Write( registryEntry.Value.Length );
					binaryWriter.Write( registryEntry.Value );
				}
			}
		}
	}
}
