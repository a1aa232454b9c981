/*
 * Builds a view model for one loyalty item, with sharing enabled only for referral items. A
 * referral item gets a Share command whose string argument picks a channel: WhatsApp, email, or
 * copying the code to the clipboard. A copy shows a toast on the main thread, and any failure is
 * logged.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Loyalties;
using QuabeDex.Resx;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuabeDex.ViewCells
{
    public class LoyaltyItemViewModel : ReactiveObject
    {
        public LoyaltyItemViewModel(LoyaltyItem loyalty)
        {
            if (loyalty.Type == LoyaltyType.Referral)
            {
                // The command's Unit results don't say which channel ran, so the latest argument
                // is kept here for the toast filter to read.
                string action = null;

                Share = ReactiveCommand.CreateFromObservable<string, System.Reactive.Unit>((arg) =>
                {
                    var _body = string.Format(AppResources.REFERRAL_CODE_SHARE_BODY,
                                              loyalty.Link,
                                              loyalty.Uuid,
                                              loyalty.PointIn);

                    action = arg;

                    switch (arg)
                    {
                        case "wa":
                            return Launcher.OpenAsync($"https://wa.me/?text={Uri.EscapeDataString(_body)}").ToObservable();
                        case "mail":
                            return Launcher.OpenAsync($"mailto:?to=&subject={Uri.EscapeDataString(AppResources.REFERRAL_CODE_SHARE_TITLE)}&body={Uri.EscapeDataString(_body)}").ToObservable();
                        default:
                            // Any other argument, "copy" included, puts only the Uuid on the
                            // clipboard.
                            return Clipboard.SetTextAsync(loyalty.Uuid).ToObservable();
                    }
                });

                // Only "copy" shows the toast, so other unmatched arguments copy silently.
                Share.Where(_ => action == "copy")
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Subscribe(_ =>
                     {
                         UserDialogs.Instance.Toast(string.Format(AppResources.COPIED_TO_CLIPBOARD, AppResources.REFERRAL_CODE));
                     });

                // Subscribing here logs launcher or clipboard failures instead of leaving them
                // unhandled.
                Share.ThrownExceptions
                     .Subscribe(exc =>
                     {
                         this.Log().Error(exc, "LoyaltyItemViewModel/Share");
                     });
            }

            Loyalty = loyalty;
        }

        public LoyaltyItem Loyalty { get; set; }
        /// <summary>
        /// Stays null for items that aren't referrals.
        /// </summary>
        public ReactiveCommand<string, System.Reactive.Unit> Share { get; set; }
    }
}
