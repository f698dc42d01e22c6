using System;
using System.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    public class FramedMessageTests
    {
        [Fact]
        public void FrameCountsUtf8BytesAndReadsBack()
        {
            var message = new FramedMessage("h\u00e9llo");
            byte[] wire = message.ToBytes();

            Assert.Equal(new byte[] { 6, 0, 0, 0 }, wire.Take(MessageHeader.HeaderSize).ToArray());
            MessageHeader header = MessageHeader.FromBytes(wire.Take(MessageHeader.HeaderSize).ToArray());
            FramedMessage back = FramedMessage.FromHeaderAndBytes(header, wire.Skip(MessageHeader.HeaderSize).ToArray());
            Assert.Equal("h\u00e9llo", back.Text);
        }

        [Fact]
        public void HeaderThatDisagreesWithPayloadIsRefused()
        {
            Assert.Throws<ArgumentException>(() => FramedMessage.FromHeaderAndBytes(new MessageHeader { Length = 10 }, new byte[8]));
            Assert.Throws<ArgumentException>(() => MessageHeader.FromBytes(new byte[3]));
        }
    }
}
