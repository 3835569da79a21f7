// Stand-in for the two hosts that a queue pass calls and these machines lack: the workflow
// website (Process2.aspx) and the HtmlGeneration web service. It answers from files in its
// folder, which the user fills:
//   UserActions.txt   a line for each workflow, activity and user:
//                     WorkflowID|ActivityName|UserName|IsListen,IsAssign,ActionTitles
//                     (no line: an empty answer, so the mail gets neither listen nor assign)
//   FORMNAME.html     the form FORMNAME, whose element with id dvmain the mail takes
//                     (no file: 404)
// and, as the web service (SOAP 1.1, any path ending in .asmx), TransferHTMLFile saves innerHTML
// as HtmlFileName in the folder; CheckOnFileExists answers that file's path, or an empty string.
// Usage: WorkflowWebsite.exe URLPREFIX FOLDER   e.g. http://127.0.0.1:5480/ site
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace WorkflowWebsite
{
    public class Program
    {
        readonly HttpListener oListener = new HttpListener();
        readonly string sFolder;

        public Program(string sPrefix, string sFolder)
        {
            oListener.Prefixes.Add(sPrefix);
            this.sFolder = Path.GetFullPath(sFolder);
        }

        static void Main(string[] args)
        {
            new Program(args[0], args[1]).Start();
            Console.WriteLine("Serving " + args[0] + " from " + Path.GetFullPath(args[1]) + "; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            oListener.Start();
            new Thread(vServe) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            oListener.Close();
        }

        void vServe()
        {
            while (oListener.IsListening)
            {
                HttpListenerContext oContext;
                try
                {
                    oContext = oListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerResponse oResponse = oContext.Response;
                try
                {
                    string sAnswer = oContext.Request.Url.AbsolutePath.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase)
                        ? sSoap(oContext.Request, oResponse)
                        : sPage(oContext.Request, oResponse);
                    byte[] byteAnswer = Encoding.UTF8.GetBytes(sAnswer);
                    oResponse.ContentLength64 = byteAnswer.Length;
                    oResponse.OutputStream.Write(byteAnswer, 0, byteAnswer.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    oResponse.StatusCode = 500;
                }
                oResponse.Close();
            }
        }

        #region Process2.aspx

        string sPage(HttpListenerRequest oRequest, HttpListenerResponse oResponse)
        {
            oResponse.ContentType = "text/html; charset=utf-8";
            switch (oRequest.QueryString["action"])
            {
                case "GetuUserAction":
                    string sKey = oRequest.QueryString["WorkflowID"] + "|" + oRequest.QueryString["ActivityName"] + "|" + oRequest.QueryString["UserName"] + "|";
                    string sPath = Path.Combine(sFolder, "UserActions.txt");
                    string sLine = File.Exists(sPath) ? File.ReadLines(sPath).FirstOrDefault(l => l.StartsWith(sKey)) : null;
                    return sLine == null ? "" : sLine.Substring(sKey.Length);
                case "RetriveformContent":
                    string sForm = Path.Combine(sFolder, Path.GetFileName(oRequest.QueryString["formName"] + ".html"));
                    if (File.Exists(sForm))
                    {
                        return File.ReadAllText(sForm);
                    }
                    break;
            }
            oResponse.StatusCode = 404;
            return "";
        }

        #endregion

        #region HtmlGeneration web service

        string sSoap(HttpListenerRequest oRequest, HttpListenerResponse oResponse)
        {
            XmlDocument oEnvelope = new XmlDocument();
            oEnvelope.Load(oRequest.InputStream);
            XmlNamespaceManager oNames = new XmlNamespaceManager(oEnvelope.NameTable);
            oNames.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            oNames.AddNamespace("t", "http://tempuri.org/");
            XmlElement oCall = (XmlElement)oEnvelope.SelectSingleNode("/s:Envelope/s:Body/*", oNames);

            string sResult;
            switch (oCall.LocalName)
            {
                case "TransferHTMLFile":
                    File.WriteAllText(sFilePath(oCall.SelectSingleNode("t:HtmlFileName", oNames).InnerText), oCall.SelectSingleNode("t:innerHTML", oNames).InnerText);
                    sResult = "true";
                    break;
                case "CheckOnFileExists":
                    string sPath = sFilePath(oCall.SelectSingleNode("t:FileName", oNames).InnerText);
                    sResult = File.Exists(sPath) ? sPath : "";
                    break;
                default:
                    throw new InvalidOperationException("No operation " + oCall.LocalName);
            }

            oResponse.ContentType = "text/xml; charset=utf-8";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<" + oCall.LocalName + "Response xmlns=\"http://tempuri.org/\"><" + oCall.LocalName + "Result>" + System.Security.SecurityElement.Escape(sResult)
                + "</" + oCall.LocalName + "Result></" + oCall.LocalName + "Response></soap:Body></soap:Envelope>";
        }

        string sFilePath(string sFileName)
        {
            return Path.Combine(sFolder, Path.GetFileName(sFileName));
        }

        #endregion
    }
}
