// Stand-in for UnityHTTP's HTTP.Request: sends with HttpClient on a task; the caller polls isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient client = new HttpClient();

		public string method;
		public Uri uri;
		public byte[] bytes;
		public Response response;
		public Exception exception;
		public volatile bool isDone;
		Dictionary<string, string> headers = new Dictionary<string, string>();

		public Request(string method, string uri, WWWForm form)
		{
			this.method = method;
			this.uri = new Uri(uri);
			bytes = form.data;
			foreach (var header in form.headers)
				SetHeader(header.Key, header.Value);
		}

		public void SetHeader(string name, string value)
		{
			headers[name] = value;
		}

		public void Send()
		{
			Task.Run(async () => {
				try {
					var message = new HttpRequestMessage(new HttpMethod(method), uri);
					if (bytes != null && bytes.Length > 0)
						message.Content = new ByteArrayContent(bytes);
					foreach (var header in headers) {
						if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
							message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						else
							message.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
					using (HttpResponseMessage reply = await client.SendAsync(message)) {
						response = new Response((int)reply.StatusCode, await reply.Content.ReadAsByteArrayAsync());
					}
				} catch (Exception e) {
					exception = e;
				}
				isDone = true;
			});
		}
	}
}
