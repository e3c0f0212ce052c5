using Microsoft.Win32;
using System;

namespace Cloud.Nginx
{
    /// <summary>
    /// Members carry explicit values, so their numbers stay fixed even if members are reordered or
    /// added.
    /// </summary>
    public enum RegDomain
    {
        /// <summary>
        /// Registry for storing file types and their properties.
        /// </summary>
        ClassesRoot = 0,
        /// <summary>
        /// Registry for storing current users settings
        /// </summary>
        CurrentUser = 1,
        /// <summary>
        /// Registry for storing settings common for all users
        /// </summary>
        LocalMachine = 2,
        /// <summary>
        /// Registry for storing common settings of currently logged in user
        /// </summary>
        User = 3,
        /// <summary>
        /// Registry for storing information about current hardware profile
        /// </summary>
        CurrentConfig = 4,
        /// <summary>
        /// Registry used for storing dynamic data (OS dependent)
        /// </summary>
        DynDa = 5,
        /// <summary>
        /// Registry used for storing performance counters (OS dependent)
        /// </summary>
        PerformanceData = 6
    }

    // Represents Windows Registry Value Types
    public enum RegValueKind
    {
        /// <summary>
        /// Unknown is 0, which is the value of an unassigned RegValueKind field.
        /// </summary>
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 5,
        QWord = 6
    }
}
