using System.Text;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    // The LAN HTTP server's parser over the native http-parser: a request is split into method,
    // target, headers and body and handed on with its connection; a malformed one is refused.
    public class HttpParserTests
    {
        [Fact]
        public void RequestIsParsedIntoItsParts()
        {
            var connection = new object();
            var parser = new HttpParser(connection, HttpParser.MessageKind.Kind0);
            string target = null;
            HttpParser.EventArgs2<HttpMessage> done = null;
            parser.RequestLineComplete += (s, e) => target = e.Value.Item2;
            parser.MessageComplete += (s, e) => done = e;

            byte[] request = Encoding.ASCII.GetBytes(
                "POST /talratix/route?x=1 HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 5\r\n\r\nhello");
            Assert.Equal(request.Length, parser.Parse(request, request.Length));

            Assert.Equal(SlotIndex.Slot3, done.Value.Request);
            Assert.Equal("/talratix/route?x=1", target);
            Assert.Equal("/talratix/route?x=1", done.Value.RawText);
            Assert.Equal(5, done.Value.ContentLength);
            Assert.Equal("127.0.0.1", done.Value.Headers["Host"]);
            Assert.Equal("hello", Encoding.ASCII.GetString(done.Value.Body));
            Assert.Same(connection, done.Sender);
        }

        [Fact]
        public void SecondRequestOnAKeptAliveConnectionHasItsOwnLineAndBody()
        {
            var parser = new HttpParser(new object(), HttpParser.MessageKind.Kind0);
            var targets = new System.Collections.Generic.List<string>();
            var bodies = new System.Collections.Generic.List<string>();
            parser.RequestLineComplete += (s, e) => targets.Add(e.Value.Item2);
            parser.MessageComplete += (s, e) => bodies.Add(Encoding.ASCII.GetString(e.Value.Body));

            byte[] requests = Encoding.ASCII.GetBytes(
                "POST /a HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 5\r\n\r\nhello" +
                "POST /b HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 5\r\n\r\nworld");
            Assert.Equal(requests.Length, parser.Parse(requests, requests.Length));

            Assert.Equal(new[] { "/a", "/b" }, targets);
            Assert.Equal(new[] { "hello", "world" }, bodies);
        }

        [Fact]
        public void MalformedRequestIsRefused()
        {
            var parser = new HttpParser(new object(), HttpParser.MessageKind.Kind0);
            bool completed = false;
            parser.MessageComplete += (s, e) => completed = true;

            byte[] request = Encoding.ASCII.GetBytes("NOT A REQUEST\r\n\r\n");
            Assert.True(parser.Parse(request, request.Length) < request.Length);
            Assert.False(completed);
        }
    }
}
