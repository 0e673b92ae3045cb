using System.Resources;
using System.IO;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Drive type enumeration.
    /// </summary>
    public enum DriveType : uint
    {
        /// <summary>
        /// Invalid.
        /// </summary>
        Unknown = 0x0,
        /// <summary>
        /// PATH does not exist.
        /// </summary>
        Error = 0x1,
        /// <summary>
        /// Removable drive.
        /// </summary>
        Removable = 0x2,
        /// <summary>
        /// Fixed drive.
        /// </summary>
        Fixed = 0x3,
        /// <summary>
        /// Remote drive (network).
        /// </summary>
        Remote = 0x4,
        /// <summary>
        /// CDROM drive.
        /// </summary>
        CDROM = 0x5,
        /// <summary>
        /// RAM disk.
        /// </summary>
        RAMDisk = 0x6
    }

    /// <summary>
    /// Codes passed to the native component. The numbers are neither sequential nor in member
    /// order, so each member keeps its explicit value. Reordering members is harmless, but every
    /// new member needs its own explicit number.
    /// </summary>
    public enum ModxCalcType : short
    {
        DOVECALCS_CIBSE_LOADS = 0,
        DOVECALCS_ASHRAE_LOADS = 1,
        DOVECALCS_APACHE_SIM = 2,
        DOVECALCS_SUNVIEW_MAR = 7,
        DOVECALCS_SUNVIEW_JUNE = 8,
        DOVECALCS_SUNVIEW_DEC = 6,
        DOVECALCS_FLUCS_DAYLIGHT_CIBSE = 4,
        DOVECALCS_LEED_8_1_CIBSE = 5,
        DOVECALCS_FLUCS_DAYLIGHT_ASHRAE = 9,
        DOVECALCS_LEED_8_1_ASHRAE = 10,
        DOVECALCS_APACHE_SIM_SHADINGLITE = 17,
        DOVECALCS_FLUCS_DAYLIGHT_PENETRATEDAYLIGHTANALYSISCIBSE = 18,
        DOVECALCS_LEED_8_1_PENETRATEDAYLIGHTANALYSISLEEDCIBSE = 19,
        DOVECALCS_FLUCS_DAYLIGHT_PENETRATEDAYLIGHTANALYSISASHRAE = 20,
        DOVECALCS_LEED_8_1_PENETRATEDAYLIGHTANALYSISLEEDASHRAE = 21,
        DOVECALCS_QUICKENERGYCALCS = 22,
        DOVECALCS_APACHE_SIM_SHADINGFULL = 23,
        DOVECALCS_SHELL_IMPORT_PREFERENCES = 159,
        SHOW_HTML_DLG = 234,
        UNLOAD_ALL_VIEWS = 236
    }
}
