using System;
using System.Net;
using System.Threading;
using System.Web;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace httpPrintServer
{
	class httpListener{
		private HttpListener listener;
		private Thread server;
		private Form1 owner;
		
		private printClass printObj;
		
		private void doStart(){
			listener.Start();
			while (true)
            {
                HttpListenerContext context = null;
                try
                {
                    context = listener.GetContext();
                    HttpListenerRequest request = context.Request;

                    string responseString = "ok";
                    
                    if ((request.Url.AbsolutePath.IndexOf("print")>-1)&&(request.HttpMethod=="GET")){
                    	string[] urlParts = request.RawUrl.Split('=');
                    	printObj.doPrint(urlParts[1]);
                    }
                    
                    if (request.Url.AbsolutePath.IndexOf("form")>-1){
                    	responseString ="<HTML> <head><meta charset=\"utf-8\"></head> <BODY>"+
                    	"<form action=\"./htmlPrint\" method=\"POST\">"+
                    	"<TEXTAREA name=\"htmlText\"></TEXTAREA><input type=\"submit\" />"+
                    	"</form>"+
                    	"</BODY></HTML>";
                    }
                    if ((request.Url.AbsolutePath.IndexOf("htmlPrint")>-1)&&(request.HttpMethod=="POST")){
                    	Stream body = request.InputStream;
						Encoding encoding = request.ContentEncoding;
						StreamReader reader = new System.IO.StreamReader(body, encoding);

						string bodyText = reader.ReadToEnd();
						
						NameValueCollection nvc = HttpUtility.ParseQueryString(bodyText);

						  foreach (string key in nvc) {
						  	#if (DEBUG)
						    MessageBox.Show(key);
						    #endif
						    if (key == "htmlText"){ printObj.printHTML(nvc[key]); }
						    
						  }
                    }
                    HttpListenerResponse response = context.Response;

                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                    response.ContentLength64 = buffer.Length;
                    System.IO.Stream output = response.OutputStream;
                    output.Write(buffer, 0, buffer.Length);
                    output.Close();
                }
                catch (Exception e)
                {
                    if (context == null) { MessageBox.Show(e.Message); continue; }
                    try { context.Response.StatusCode = 500; context.Response.Close(); } catch { context.Response.Abort(); }
                    ThreadPool.QueueUserWorkItem(_ => MessageBox.Show(e.Message));
                }
            }
		}
		
		public httpListener(Form1 _owner, printClass _printObj){
			this.printObj=_printObj;
			this.owner=_owner;
		}
		
		public bool start(string[] prefixes){
			if (!HttpListener.IsSupported)
            {
                MessageBox.Show("Данная система не поддерживает прослушивание!");
                return false;
            }
            // URI prefixes are required,
            // for example "http://contoso.com:8080/index/".
            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            // Create a listener.
            listener = new HttpListener();
            // Add the prefixes.
            foreach (string s in prefixes)
            {
                listener.Prefixes.Add(s.Replace('*', '+'));
            }
            #if (DEBUG)
           	MessageBox.Show("прослушка запуск");
            #endif
            server = new Thread(new ThreadStart(this.doStart));
            server.IsBackground = false;
            server.Start();
            return true;
		}

		public void stop(){
			try{
				listener.Close();
				server.IsBackground=true;
				server.Abort();
			}catch{}
		}
		
	}
}
