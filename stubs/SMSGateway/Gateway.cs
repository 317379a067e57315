// Stand-in for the SMS provider's SOAP 1.1 RPC/encoded service (urn:SMSService, types in urn:SMSServiceType),
// which can't be had here. Not the provider's code: a small gateway on loopback for the example and the tests.
// It serves getBalance, sendSingle2 and query for the accounts given when it starts ("name:password:credit");
// any other operation, a wrong username or password or an unknown submitId is a SOAP fault.
// Document status codes: 1 queued, 2 delivered (from one second after the message is due),
// 3 recipient is not a phone number, 4 no credit left. Codes 3 and 4 cost nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SMSGateway {
    public class Gateway {
        private class Account {
            public string Password;
            public double Credit;
        }

        private class Document {
            public string Owner;
            public string Recipient;
            public int Status;
            public DateTime Due;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Document> documents = new Dictionary<string, Document>();
        private int lastDocumentId;

        public Gateway(string Url, IEnumerable<string> Accounts) {
            listener.Prefixes.Add(new Uri(Url).GetLeftPart(UriPartial.Authority) + "/");
            foreach (string lAccount in Accounts) {
                string[] lParts = lAccount.Split(':');
                accounts[lParts[0]] = new Account { Password = lParts[1], Credit = double.Parse(lParts[2], CultureInfo.InvariantCulture) };
            }
        }

        public static void Main(string[] args) {
            if (args.Length < 2) {
                Console.Error.WriteLine("usage: SMSGateway.exe URL name:password:credit [...]");
                Environment.Exit(2);
            }
            new Gateway(args[0], args.Skip(1)).Start();
            Console.WriteLine("SMS gateway stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start() {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() {
            listener.Close();
        }

        private void Serve() {
            while (listener.IsListening) {
                HttpListenerContext locContext;
                try {
                    locContext = listener.GetContext();
                } catch (Exception) {
                    return;
                }
                Answer(locContext);
            }
        }

        private void Answer(HttpListenerContext Context) {
            string locBody;
            Context.Response.StatusCode = 200;
            try {
                XmlDocument locRequest = new XmlDocument();
                locRequest.Load(Context.Request.InputStream);
                XmlElement locCall = locRequest.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0]
                    .ChildNodes.OfType<XmlElement>().First();
                Dictionary<string, string> locArgs = locCall.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText);
                locBody = "<tns:" + locCall.LocalName + "Response>" + Call(locCall.LocalName, locArgs) + "</tns:" + locCall.LocalName + "Response>";
            } catch (Exception e) {
                Context.Response.StatusCode = 500;
                locBody = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring><detail /></soap:Fault>";
            }
            byte[] locAnswer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:tns=\"urn:SMSService\" xmlns:types=\"urn:SMSServiceType\">"
                + "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + locBody + "</soap:Body></soap:Envelope>");
            Context.Response.ContentType = "text/xml; charset=utf-8";
            Context.Response.ContentLength64 = locAnswer.Length;
            Context.Response.OutputStream.Write(locAnswer, 0, locAnswer.Length);
            Context.Response.Close();
        }

        private string Call(string Operation, Dictionary<string, string> Args) {
            if (Operation != "getBalance" && Operation != "sendSingle2" && Operation != "query") {
                throw new Exception("Operation not served: " + Operation);
            }
            Account locAccount;
            if (!accounts.TryGetValue(Arg(Args, "username"), out locAccount) || locAccount.Password != Arg(Args, "password")) {
                throw new Exception("Wrong username or password");
            }
            if (Operation == "getBalance") {
                return "<getBalanceReturn xsi:type=\"xsd:double\">" + XmlConvert.ToString(locAccount.Credit) + "</getBalanceReturn>";
            }
            if (Operation == "sendSingle2") {
                string locScheduled = Arg(Args, "scheduled");
                Document locNew = new Document { Owner = Arg(Args, "username"), Recipient = Arg(Args, "recipient"), Status = 1 };
                locNew.Due = locScheduled == "" ? DateTime.Now : DateTime.Parse(locScheduled, CultureInfo.InvariantCulture);
                if (!Regex.IsMatch(locNew.Recipient, @"^\+?[0-9]+$")) {
                    locNew.Status = 3;
                } else if (locAccount.Credit < 1) {
                    locNew.Status = 4;
                } else {
                    locAccount.Credit -= 1;
                }
                string locId = (++lastDocumentId).ToString(CultureInfo.InvariantCulture);
                documents[locId] = locNew;
                return "<sendSingle2 xsi:type=\"types:SubmitStatusEx\"><documentId xsi:type=\"xsd:string\">" + locId + "</documentId></sendSingle2>";
            }
            Document locDocument;
            if (!documents.TryGetValue(Arg(Args, "submitId"), out locDocument) || locDocument.Owner != Arg(Args, "username")) {
                throw new Exception("Unknown submitId: " + Arg(Args, "submitId"));
            }
            int locStatus = locDocument.Status == 1 && DateTime.Now >= locDocument.Due.AddSeconds(1) ? 2 : locDocument.Status;
            return "<queryReturn xsi:type=\"soapenc:Array\" soapenc:arrayType=\"types:SubmitStatus[1]\"><item xsi:type=\"types:SubmitStatus\">"
                + "<recipient xsi:type=\"xsd:string\">" + SecurityElement.Escape(locDocument.Recipient) + "</recipient>"
                + "<statusCode xsi:type=\"xsd:int\">" + locStatus + "</statusCode></item></queryReturn>";
        }

        private static string Arg(Dictionary<string, string> Args, string Name) {
            string locValue;
            return Args.TryGetValue(Name, out locValue) ? locValue : "";
        }
    }
}
