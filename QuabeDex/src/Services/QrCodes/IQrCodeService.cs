/*
 * Checks in with a QR code string and returns the resulting CheckInEvent.
 */
using QuabeDex.Data.Models.Events;
using System;

namespace QuabeDex.Services.QrCodes
{
    public interface IQrCodeService
    {
        IObservable<CheckInEvent> CheckInEvent(string qrCode);
    }
}
