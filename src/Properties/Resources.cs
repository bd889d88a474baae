/*
 * Builds a new Icon from the embedded resource appicon_32.ico on every access.
 */
namespace XSOverlayApp.Properties
{
    internal static class Resources
    {
        internal static System.Drawing.Icon appicon_32 => new System.Drawing.Icon(typeof(Resources), "appicon_32.ico");
    }
}
