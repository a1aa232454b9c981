/*
 * Sends a contact message and yields a string.
 */
using System;

namespace QuabeDex.Services.Informations
{
    public interface IContactUsService
    {
        IObservable<string> SendMessage(string fullname, string email, string message, string phone, string address);
    }
}
