using System.Net.Mail;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    internal static class EmailValidator
    {
         /// <summary>
         /// Valid only when MailAddress parses the input and its address equals the input exactly,
         /// which rejects forms with display names. Null or empty input throws inside and returns
         /// false.
         /// </summary>
         public static bool IsValidEmail(string email)
         {
             try
             {
                 var emailAddress = new MailAddress(email);
                 return emailAddress.Address == email;
             }
             catch
             {
                 return false;
             }
         }
    }
}
