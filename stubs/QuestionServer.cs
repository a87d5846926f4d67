// Stand-in for the game's question server: answers GET <url>getQuestions with the JSON file it was
// given, and 404 elsewhere.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public static class QuestionServer {
    public static HttpListener Start(string url, string file) {
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () => {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) {
                    return;
                }
                var response = context.Response;
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == new Uri(url).AbsolutePath + "getQuestions") {
                    var body = Encoding.UTF8.GetBytes(File.ReadAllText(file));
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        });
        return listener;
    }
}
