/*
 * Posts a QR code string as the qr query value with the fixed token header and receives a
 * CheckInEvent.
 */
using QuabeDex.Data.Models.Events;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.QrCodes
{
    public interface IQrCodeApi
    {
        [Post("/check-in")]
        [Headers("token: 123")]
        IObservable<BaseResponse<CheckInEvent>> CheckInEvent([AliasAs("qr")] string qrCode);
    }
}
