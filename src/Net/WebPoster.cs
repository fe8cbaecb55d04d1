using System;
using System.Net;


namespace Syvidex.Net
{
    /// <summary>
    /// Posts data to a configured URL and returns with the WebResponse status code.
    /// </summary>
    public class WebPoster
    {
        private Uri _uri;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="uri">The Uri(Uniform Resource Identifer) of the URL that with receive the POST request..</param>
        public WebPoster(string uri)
        {
            // Throws UriFormatException for a malformed or relative address.
            _uri = new Uri(uri);
        }

        /// <summary>
        /// A string representation of the URI Object URL to that some data is posted.
        /// </summary>
        /// <returns>A string representation of the URI Object URL which data is posted to.</returns>
        public override string ToString()
        {
            return _uri.ToString();
        }

        /// <summary>
        /// Sets the ContentType, Method and post the buffer, and returns the response status.
        /// </summary>
        /// <param name="buffer">The buffer containing the Post Data.</param>
        /// <param name="contenttype">The Post ContentType.</param>
        /// <returns>The status that the web server return.</returns>
        public HttpStatusCode Post(byte[] buffer, string contenttype)
        {
            System.Net.WebRequest post = System.Net.WebRequest.Create(_uri);
            post.Method = "POST";
            post.ContentType = contenttype;
            // ContentLength must be set before the request stream is opened and must match the
            // bytes written.
            post.ContentLength = buffer.Length;
            using (System.IO.Stream stream = post.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)post.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (System.Net.HttpWebResponse)e.Response;
            }

            // The response is disposed once its status has been read.
            using (response)
                return response.StatusCode;
        }

        /// <summary>
        /// Posts the string with the a user defined encoding.
        /// </summary>
        /// <param name="data">The string to be encoded and posted.</param>
        /// <param name="encoding">The String encoding.</param>
        /// <returns>The status that the web server return.</returns>
        public HttpStatusCode Post(string data, System.Text.Encoding encoding)
        {
            // The content type is always text/html and carries no charset, whatever encoding was
            // used.
            return Post(encoding.GetBytes(data), "text/html");
        }

        /// <summary>
        /// Posts the string with the default utf8 encoding.
        /// </summary>
        /// <param name="data">The string to be encoded and posted.</param>
        /// <returns>The status that the web server return.</returns>
        public HttpStatusCode Post(string data)
        {
            return Post(data, System.Text.Encoding.UTF8);
        }

    }
}
