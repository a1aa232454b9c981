/*
 * Sends a scanned QR code to the backend to check in to an event and emits the resulting event. It
 * refuses early when the device has no network.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Essentials;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Events;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using Splat;

namespace QuabeDex.Services.QrCodes
{
    public class QrCodeService : IQrCodeService
    {
        private readonly IApiService<IQrCodeApi> _ApiService;

        public QrCodeService(IApiService<IQrCodeApi> apiService = null)
        {
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IQrCodeApi>>();
        }

        public IObservable<CheckInEvent> CheckInEvent(string qrCode)
        {
            // The check runs when the method is called, so the exception is thrown directly to the
            // caller rather than delivered through the observable.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.CheckInEvent(qrCode)
                .Select(x => x.EnsureSuccessAndValidStatusCode());
        }
    }
}
