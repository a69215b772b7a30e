/*
 * Common shape of an SMS: a text body plus recipient phone numbers.
 */
using System.Collections.Generic;

namespace GalbeVel.SMS.Interfaces
{
    public interface IMessage
    {
        string Text { get; set; }
        List<string> RecipientPhoneNumbers { get; set; }
    }
}
