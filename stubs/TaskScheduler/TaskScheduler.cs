// Stand-in for the interop assembly of the Windows Task Scheduler 2.0 type library (taskschd.dll): the coclass and
// the dual interfaces the diagnostic program calls, in vtable order (slots it does not call are placeholders).
using System;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    public enum _TASK_ENUM_FLAGS
    {
        TASK_ENUM_HIDDEN = 1
    }

    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskService
    {
        [DispId(1)]
        ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] string path);

        [DispId(2)]
        void GetRunningTasks();

        [DispId(3)]
        void NewTask();

        [DispId(4)]
        void Connect([Optional, MarshalAs(UnmanagedType.Struct)] object serverName, [Optional, MarshalAs(UnmanagedType.Struct)] object user,
            [Optional, MarshalAs(UnmanagedType.Struct)] object domain, [Optional, MarshalAs(UnmanagedType.Struct)] object password);
    }

    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), CoClass(typeof(TaskSchedulerClass))]
    public interface TaskScheduler : ITaskService
    {
    }

    [ComImport, Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD"), ClassInterface(ClassInterfaceType.None)]
    public class TaskSchedulerClass
    {
    }

    [ComImport, Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskFolder
    {
        [DispId(1)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0)]
        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(3)]
        ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] string path);

        [DispId(4)]
        ITaskFolderCollection GetFolders(int flags);

        [DispId(5)]
        void CreateFolder();

        [DispId(6)]
        void DeleteFolder();

        [DispId(7)]
        void GetTask();

        [DispId(8)]
        IRegisteredTaskCollection GetTasks(int flags);
    }

    [ComImport, Guid("79184A66-8664-423F-97F1-637356A5D812"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskFolderCollection
    {
        [DispId(1)]
        int Count { get; }

        [DispId(0)]
        ITaskFolder this[[MarshalAs(UnmanagedType.Struct)] object index] { get; }
    }

    [ComImport, Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRegisteredTaskCollection
    {
        [DispId(1)]
        int Count { get; }

        [DispId(0)]
        IRegisteredTask this[[MarshalAs(UnmanagedType.Struct)] object index] { get; }
    }

    [ComImport, Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRegisteredTask
    {
        [DispId(1)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0)]
        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(2)]
        int State { get; }

        [DispId(3)]
        bool Enabled { get; set; }

        [DispId(5)]
        void Run();

        [DispId(6)]
        void RunEx();

        [DispId(7)]
        void GetInstances();

        [DispId(8)]
        DateTime LastRunTime { get; }

        [DispId(9)]
        int LastTaskResult { get; }

        [DispId(10)]
        int NumberOfMissedRuns { get; }

        [DispId(11)]
        DateTime NextRunTime { get; }
    }
}
