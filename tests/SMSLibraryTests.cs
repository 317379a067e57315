/*
 * xUnit tests of SMSLibrary and SMSServiceService against the loopback gateway that GatewayFixture
 * starts once for the test class and stops on dispose. The balance checks use the accounts credit
 * and async, which no other test touches, so sends from other tests can't shift the numbers they
 * expect. The remaining tests share user, whose 100 credits keep its sends from getting status 4.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Web.Services.Protocols;
using SMSGateway;
using Welnetec.Database;
using Xunit;

namespace ValleLix.Tests {
    public class GatewayFixture : IDisposable {
        private readonly Gateway gateway;

        public GatewayFixture() {
            // ServerName must hold a full URL, since the gateway listens only on its scheme, host
            // and port. If the SMS.ServerName key is missing, new Uri gets null and throws, so the
            // fixture fails.
            gateway = new Gateway(new ExternalSettings(ExternalSettings.ExternalSettingType.SMS).ServerName,
                new[] { "credit:pw:10", "async:pw:7", "user:pw:100" });
            gateway.Start();
        }

        public void Dispose() {
            gateway.Stop();
        }
    }

    public class SMSLibraryTests : IClassFixture<GatewayFixture> {
        private readonly SMSLibrary library = new SMSLibrary();

        [Fact]
        public void SMSCreditFallsByOneForEachMessageSent() {
            Assert.Equal(10, library.SMSCredit("credit", "pw"));
            library.SendSMS("credit", "pw", "+491701234567", "Hello", null, null, null);
            Assert.Equal(9, library.SMSCredit("credit", "pw"));
        }

        [Fact]
        public void SendSMSWaitsUntilDelivered() {
            // The gateway reports 2 only from one second after the message is due, so this passes
            // only if SendSMS returns after that point.
            Assert.Equal(2, library.SendSMS("user", "pw", "+491701234567", "Hello", "Me", null, null));
        }

        [Fact]
        public void SendSMSReturnsAnErrorStatusAtOnce() {
            Stopwatch locWatch = Stopwatch.StartNew();
            // abc is not a phone number, so the gateway stores status 3 at once; 900 ms stays
            // under the one second that a delivery takes.
            Assert.Equal(3, library.SendSMS("user", "pw", "abc", "Hello", null, null, null));
            Assert.InRange(locWatch.ElapsedMilliseconds, 0, 900);
        }

        [Fact]
        public void SendSMSStopsWaitingAfterTheConfiguredSeconds() {
            Stopwatch locWatch = Stopwatch.StartNew();
            // Scheduled an hour ahead, the message stays at 1, so the elapsed time checks that
            // SendSMS gave up within 2 to 5 seconds instead of waiting for delivery.
            Assert.Equal(1, library.SendSMS("user", "pw", "+491701234567", "Later", null, DateTime.Now.AddHours(1).ToString("s"), null));
            Assert.InRange(locWatch.ElapsedMilliseconds, 2000, 5000);
        }

        [Fact]
        public void GetBalanceAsyncRaisesGetBalanceCompleted() {
            SMSServiceService locService = new SMSServiceService();
            getBalanceCompletedEventArgs locArgs = null;
            ManualResetEvent locDone = new ManualResetEvent(false);
            locService.getBalanceCompleted += (sender, e) => {
                locArgs = e;
                locDone.Set();
            };
            locService.getBalanceAsync("async", "pw");
            Assert.True(locDone.WaitOne(10000));
            Assert.Equal(7, locArgs.Result);
        }

        [Fact]
        public void SMSCreditThrowsTheGatewaysFaultOnAWrongPassword() {
            SoapException locFault = Assert.Throws<SoapException>(() => library.SMSCredit("user", "wrong"));
            // The gateway's fault string reaches the caller as the exception message.
            Assert.Equal("Wrong username or password", locFault.Message);
        }
    }
}
