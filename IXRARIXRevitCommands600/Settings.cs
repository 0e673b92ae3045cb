namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// The settings form for the oldest API: VESettings without its gbXML page and MEP check.
    /// </summary>
    public class Settings : VESettings
    {
        public Settings() : base(false, false)
        {
        }
    }
}
