/*
 * Registers an Android implementation of IApplicationProcess with the Xamarin.Forms
 * DependencyService, and its Terminate kills the app's own process by id.
 */
using QuabeDex.NativeFeatures;
using Xamarin.Forms;
using Plugin.FirebasePushNotification;
using Android.Content;
using QuabeDex.Droid.NativeFeatures;

[assembly: Dependency(typeof(ApplicationProcess))]
namespace QuabeDex.Droid.NativeFeatures
{
    public class ApplicationProcess : IApplicationProcess
    {
        public void Terminate()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
