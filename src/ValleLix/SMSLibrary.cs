/*
 * Sends one SMS through a web service client, then polls its status, and can also read the account
 * balance. SendSMS first calls GetTotalWait to learn how many one-second polls to allow. It
 * returns the last status code it saw, as a double.
 */
using System;
using System.Web;
using Welnetec.Database;

namespace ValleLix {
    public class SMSLibrary {
        public double SMSCredit(string UserName, string Password) {
            SMSServiceService locSMSService = new SMSServiceService();
            return locSMSService.getBalance(UserName, Password);
        }

        /// <summary>
        /// Reads the SMS setting's Port value as a count of polls, with 15 when it is empty; if
        /// loading or parsing fails, 15 is returned, because that value is set before the try.
        /// </summary>
        private int GetTotalWait() {
            int locTotalWait = 15;
            try {
                ExternalSettings locSettings = new ExternalSettings(ExternalSettings.ExternalSettingType.SMS);
                string locCheckTime = string.IsNullOrEmpty(locSettings.Port) ? "15" : locSettings.Port;
                locTotalWait = Convert.ToInt32(locCheckTime);
                // Raises zero or negative counts to 1, so "0" or "-5" gives 1.
                locTotalWait = locTotalWait < 1 ? 1 : locTotalWait;
                return locTotalWait;
            } catch (Exception) {
                return locTotalWait;
            }
        }


        public double SendSMS(string UserName, string Password, string Recipient, string Text, string Sender, string scheduled, string validity) {
            SMSServiceService locSMSService = new SMSServiceService();
            SubmitStatusEx locSubSingle;
            SubmitStatus[] locRetrieve;
            int locTotalWait = GetTotalWait();

            locSubSingle = locSMSService.sendSingle2(UserName, Password, Recipient, Text, "ASCII", "", Sender, scheduled, validity);
            locRetrieve = locSMSService.query(UserName, Password, locSubSingle.documentId);

            // Codes 2 and 11 return at once; codes other than these and 1, 6, 9 or 10 skip
            // polling.
            if (locRetrieve[0].statusCode == 2 || locRetrieve[0].statusCode == 11) {
                return Convert.ToDouble(locRetrieve[0].statusCode);
            }

            if (locRetrieve[0].statusCode == 1 || locRetrieve[0].statusCode == 6 || locRetrieve[0].statusCode == 9 ||
                locRetrieve[0].statusCode == 10) {
                // Blocks the calling thread, so a count of 15 can take about 15 seconds plus the
                // service calls.
                for (int i = 0; i < locTotalWait; i++) {
                    System.Threading.Thread.Sleep(1000);
                    locRetrieve = locSMSService.query(UserName, Password, locSubSingle.documentId);

                    if (locRetrieve[0].statusCode == 2 || locRetrieve[0].statusCode == 11) {
                        return Convert.ToDouble(locRetrieve[0].statusCode);
                    }
                }
            }

            // Reached when polling runs out or never starts.
            return Convert.ToDouble(locRetrieve[0].statusCode);
        }


    }
}
