using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SikkerMail
{
    class WebService
    {
        // Wether or not webservice is ok
        public bool success = true;
        // response code from server
        private int response;
        // Stringresponse from server
        private string stringresponse;
        // http webrequest object
        private HttpWebRequest webRequest;
        // http status code
        public int StatusCode { get; set; }
        // Base address of the web service, from the <WebServiceUrl> setting
        private string webServiceUrl;

        public WebService( string webServiceUrl )
        {
            this.webServiceUrl = webServiceUrl;
        }

        // Get email category from webservice - check_v4.php
        public int GetEmailCategory( string email, string emailsender, string secretkey, bool logWsCalls = false )
        {
            // Reset success flag
            success = false;
            try
            {
                // The values are URL-encoded, so a '&', '#' or '+' in an address or key cannot
                // change the query sent.
                string url = webServiceUrl + "securemail/check_v4.php?mail=" + Uri.EscapeDataString( email ) +
                                "&sender=" + Uri.EscapeDataString( emailsender ) +
                                "&hash=" + Uri.EscapeDataString( secretkey );
                if( logWsCalls )
                {
                    // Everything from "&hash=" on is cut before logging so the secret key never
                    // gets into the log.
                    Logger.Log( "GetEmailCategory() - " + url.Substring( 0, url.IndexOf( "&hash=" ) ) + "&hash=***" );
                }

                // Send post request to webservice
                if( SendWebRequest( url, "", "POST" ) )
                {
                    // success is set only once the request returns true, which it does only when
                    // the status could be read as a number.
                    success = true;

                    if( logWsCalls )
                    {
                        Logger.Log( "GetEmailCategory() - Check: " + email +
                                    " Response: " + response.ToString() );
                    }
                    // response is an instance field filled in by SendWebRequest, so one instance
                    // should not serve calls running at the same time.
                    return response;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException( "GetEmailCategory()", ex );
            }

            // Return -1 if something is wrong
            return -1;
        }
        // Get header status code from webservice - check_v4.php
        public int CmiRequest(  string email, string emaildomain, string secretkey, string requestKey, bool logWsCalls = false)
        {
            try
            {
                // The sender is always "noreply@" plus the domain, so the lookup is by customer
                // domain and not by one real sender.
                string url = webServiceUrl + "securemail/check_v4.php?mail=" + email +
                                    "&sender=noreply@" + emaildomain +
                                    "&hash=" + secretkey +
                                    "&requestkey=" + requestKey;
                if( logWsCalls )
                {
                    Logger.Log( "CmiRequest() - " + url.Substring( 0, url.IndexOf( "&hash=" ) ) + "&hash=***" );
                }

                // Unlike GetEmailCategory, this method never sets success, so callers must go by
                // the return value, where -1 means failure.
                if( SendWebRequest( url, "", "POST" ) )
                {
                    if( logWsCalls )
                    {
                        Logger.Log( "CmiRequest() - Check customer: " + emaildomain + " for \"" + requestKey + "\". Response: " + response.ToString() );
                    }

                    return response;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException( "CmiRequest()", ex);
            }
            // Return -1 if something wrong
            return -1;
        }

        // Get eboks afhentningssystem from webservice
        public string GetEboksAfhentningsSystem( string ebokscustomerid )
        {
            success = false;
            // Send the request (type string response back)
            if( SendEboksWebRequest( webServiceUrl + "eboks/eboksws.php?id=eboks" + ebokscustomerid, "", "POST" ) )
            {
                success = true;
                // stringresponse is the raw response body and is not parsed, unlike the XML status
                // read by SendWebRequest.
                return stringresponse;
            }

            // Return "" if something wrong
            return "";
        }

        // Handle webrequest towards eboks afhentningssystem webservice
        private bool SendEboksWebRequest( string url, string postData, string Method = "POST" )
        {
            // response is reset to -1 so an older status code can never be read after this call.
            response = -1;


            webRequest = CreateEboksWebRequest( url, Method );
            try
            {
                using( WebResponse WSresponse = webRequest.GetResponse() )
                {
                    using( Stream Responsestream = WSresponse.GetResponseStream() )
                    {
                        // Read the response from server (XML in UTF8)
                        StreamReader reader = new StreamReader( Responsestream, Encoding.UTF8 );
                        // The reader is not disposed here, but the response stream holding it is
                        // closed by the using block around it.
                        stringresponse = reader.ReadToEnd();
                    }
                }
            }
            catch(WebException wex)
            {
                HandleWebException( wex );
                return false;
            }
            catch(Exception ex)
            {
                HandleWebException( ex );
                return false;
            }
            return true;
        }

        // Create the webrequest object to be used for eboks afhentningssystem webservice
        private HttpWebRequest CreateEboksWebRequest( string url, string Method = "POST" )
        {
            HttpWebRequest eboksWebRequest = WebRequest.Create( url ) as HttpWebRequest;

            if( eboksWebRequest != null )
            {
                eboksWebRequest.Method = Method;
                // This turns off the Expect: 100-continue handshake, which would add a round trip
                // before a POST with no body.
                eboksWebRequest.ServicePoint.Expect100Continue = false;
                eboksWebRequest.Timeout = 10000;
                eboksWebRequest.ContentType = "application/xml; charset=utf-8";
                // The body is always empty; ContentLength must be zero for a POST with no data
                // written.
                eboksWebRequest.ContentLength = 0;
                eboksWebRequest.AllowAutoRedirect = true;
                eboksWebRequest.KeepAlive = false;
            }

            return eboksWebRequest;
        }

        // Send webrequest - checkweb
        private bool SendWebRequest( string url, string postData, string Method = "POST" )
        {
            // Create web request object
            response = -1;
            webRequest = CreateWebRequest( url, Method );
            try
            {
                using( WebResponse WSresponse = webRequest.GetResponse() )
                {
                    // Errors while reading or parsing the body are logged and the method returns
                    // false.
                    try
                    {
                        using( Stream Responsestream = WSresponse.GetResponseStream() )
                        {
                            XDocument doc = null;

                            // Read the response from server as XML
                            using( StreamReader reader = new StreamReader( Responsestream ) )
                            {
                                doc = XDocument.Load( reader );
                            }

                            if( doc != null )
                            {
                                // Find XML tag "Status"
                                XElement result = doc.Descendants( "status" ).Single();
                                try
                                {
                                    // Get value from the xml tag - response code
                                    response = Convert.ToInt32( result.Value );
                                }
                                catch(Exception ex)
                                {
                                    Logger.LogException( "SendWebRequest().Status", ex );
                                    return false;
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.LogException( "SendWebRequest().GetResponseStream()", ex );
                        return false;
                    }
                }
            }
            catch(WebException wex)
            {
                HandleWebException( wex );
                return false;
            }
            catch(Exception ex)
            {
                HandleWebException( ex );
                return false;
            }
            return true;
        }

        // Create web request object - checkweb
        private HttpWebRequest CreateWebRequest( string url, string Method = "POST" )
        {
            HttpWebRequest myWebRequest = null;

            try
            {
                myWebRequest = WebRequest.Create( url ) as HttpWebRequest;

                if( myWebRequest != null )
                {
                    myWebRequest.Method = Method;
                    myWebRequest.ServicePoint.Expect100Continue = false;
                    myWebRequest.Timeout = 10000;
                    myWebRequest.ContentType = "application/x-www-form-urlencoded";
                    myWebRequest.ContentLength = 0;

                    // Only this request uses the system proxy; the eboks request uses the default
                    // proxy setting.
                    myWebRequest.Proxy = WebRequest.GetSystemWebProxy();
                }
            }
            catch(Exception ex)
            {
                Logger.LogException( "CreateWebRequest()", ex );
            }

            // This can return null, and then the GetResponse call in the caller throws and goes to
            // the general exception handler.
            return myWebRequest;
        }

        // Handle Webexceptions
        private void HandleWebException( dynamic exception )
        {
            int webStatus = -1;
            string webStatusDescription = "";


            if( exception is WebException )
            {
                // A timeout or a failed connection has no response, so no HTTP code or description
                // is available.
                if( ( (WebException)exception ).Response != null )
                {
                    webStatus = (int)( ( (HttpWebResponse)( ( (WebException)exception ).Response ) ).StatusCode );
                    webStatusDescription = ( ( (HttpWebResponse)( ( (WebException)exception ).Response ) ).StatusDescription );
                    ( (WebException)exception ).Response.Close();
                }
                else
                {
                    // StatusCode is never set to anything other than -1 in this class; the message
                    // box below goes by webStatus.
                    StatusCode = -1;
                }

                if( webStatus != -1 )
                    MessageBox.Show( "Error occourred while communicating with the webservice." + Environment.NewLine +
                                     "Message: " + webStatusDescription + Environment.NewLine +
                                     "Please contact your System administrator", "SecureMail add-in",
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Error );
                // This is always logged, whether or not a message box was shown.
                Logger.LogException( "HandleWebException(). Web Status = " + ( (WebException)exception ).Status + "\n\n" + webStatus.ToString() + " - " + webStatusDescription, exception );
            }
            else
            {
                StatusCode = -1;
                Logger.LogException( "HandleWebException().", exception );
            }
        }
    }
}
