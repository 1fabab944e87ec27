/*
 * Collects NetMQ frames in the order they are added and wraps them into one NetMQMessage. Strings
 * become UTF-8 frames and byte arrays become frames as given. Every Add returns the builder, so
 * calls can chain.
 */
using System.Collections.Generic;
using System.Text;
using NetMQ;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public class MessageBuilder
    {
        private readonly List<NetMQFrame> frames;

        public MessageBuilder()
        {
            this.frames = new List<NetMQFrame>();
        }

        public MessageBuilder Add(IEnumerable<NetMQFrame> nextFrames)
        {
            this.frames.AddRange(nextFrames);
            return this;
        }
        
        public MessageBuilder Add(params NetMQFrame[] nextFrames)
        {
            this.frames.AddRange(nextFrames);
            return this;
        }

        public MessageBuilder Add(string text)
        {
            this.frames.Add(new NetMQFrame(text, Encoding.UTF8));
            return this;
        }

        public MessageBuilder Add(byte[] data)
        {
            this.frames.Add(new NetMQFrame(data));
            return this;
        }

        /// <summary>
        /// The list is not cleared, so a later call builds a message from all frames added so far.
        /// </summary>
        public NetMQMessage GetMessage()
        {
            return new NetMQMessage(this.frames);
        }
    }
}
