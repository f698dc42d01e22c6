using LanriLio.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
#if __ANDROID__
using Android.Net;
using Square.OkHttp3;
using Java.IO;
using HttpRequestException = System.Net.Http.HttpRequestException;
using Task = System.Threading.Tasks.Task;
using Uri = System.Uri;
#endif

internal class NetworkHttpClient : IDisposable
{
    private Logger log;

    public static NetworkHttpClient CreateForNetwork(Network network, OkHttpClient okHttpClient)
    {
        return new NetworkHttpClient(okHttpClient.NewBuilder().SocketFactory(network.SocketFactory).Build());
    }

    public OkHttpClient Client { get; set; }

    public NetworkHttpClient(OkHttpClient okHttpClient)
    {
        log = Logger.GetInstance(ResourceStrings.Get(11766), ResourceStrings.Get(7670));
        this.Client = okHttpClient;
    }

    public Task<HttpResponse> FetchAsync(string requestUrl)
    {
        return FetchAsync(requestUrl, CancellationToken.None);
    }

    public Task<HttpResponse> FetchAsync(string requestUrl, CancellationToken cancellationToken)
    {
        HttpRequest request = new HttpRequest
        {
            Method = "GET",
            Url = new Uri(requestUrl),
        };

        return SendRequestAsync(request, cancellationToken);
    }

    public async Task<string> FetchStringAsync(string requestUrl, CancellationToken cancellationToken)
    {
        HttpRequest request = new HttpRequest
        {
            Method = "GET",
            Url = new Uri(requestUrl)
        };

        HttpResponse response = await SendRequestAsync(request, cancellationToken);
        response.EnsureSuccess();

        return Encoding.UTF8.GetString(response.Body);
    }

    public Task<string> FetchString(string requestUrl)
    {
        return FetchStringAsync(requestUrl, CancellationToken.None);
    }

#if __ANDROID__

    private sealed class CallCanceller
    {
        public ICall call;

        public void Cancel()
        {
            call.Cancel();
        }
    }

    public async Task<HttpResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var cancellationTokenRegisterClass = new CallCanceller();
            var builder = new Request.Builder().Url(request.Url.ToString());

            RequestBody requestBody = null;
            if (request.Method != "GET" && request.Method != "HEAD")
            {
                if (request.Body == null) request.Body = new byte[0];
                requestBody = RequestBody.Create(null, request.Body);
            }
            builder.Method(request.Method, requestBody);

            foreach (KeyValuePair<string, string> kvp in request.Headers)
            {
                builder.AddHeader(kvp.Key, kvp.Value);
            }

            OkHttpClient okHttpClient = Client;
            if (!request.FollowRedirects)
            {
                okHttpClient = Client.NewBuilder().FollowRedirects(false).Build();
            }

            cancellationTokenRegisterClass.call = okHttpClient.NewCall(builder.Build());
            var cancellationRegistration = cancellationToken.Register(cancellationTokenRegisterClass.Cancel);

            Response response = null;
            ResponseBody body = null;

            try
            {
                response = await cancellationTokenRegisterClass.call.ExecuteAsync();

                HttpResponse r = new HttpResponse
                {
                    Code = response.Code()
                };

                var headers = response.Headers();
                if (headers != null)
                {
                    for (int i = 0; i < headers.Size(); i++)
                    {
                        r.Headers[headers.Name(i)] = HeaderValues.JoinValues(headers.Values(headers.Name(i)));
                    }
                }

                body = response.Body();

                if (body != null)
                {
                    r.Body = await body.BytesAsync();
                }

                return r;
            }
            finally
            {
                cancellationRegistration.Dispose();
                if (response != null) response.Close();
                if (body != null) body.Close();
            }
        }
        catch (IOException e)
        {
            if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException(cancellationToken);
            throw new HttpRequestException(e.Message);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            log.Warning($"HTTP client error: {e.Message}");
            throw;
        }
    }

    public Task<HttpResponse> SendRequestAsync(HttpRequest request)
    {
        return SendRequestAsync(request, CancellationToken.None);
    }
#endif
    public void Dispose()
    {

    }
}
