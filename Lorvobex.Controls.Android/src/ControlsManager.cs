/*
 * Provides an empty static Init entry point for Android controls.
 */
namespace Lorvobex.Controls.Android
{
    public static class ControlsManager
    {
        public static void Init()
        {
            
        }
    }
}
