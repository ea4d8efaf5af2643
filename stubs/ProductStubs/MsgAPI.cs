// Stand-in for the product's message bus (MsgAPI): named channels within one process. A
// responder puts an object's methods on a channel; a requester on that channel calls them by
// name and gets the reply back.
using System;
using System.Collections.Generic;
using System.Reflection;
using CommonDotNET;

namespace MsgAPI
{
    public static class ChannelResponder
    {
        /// <summary>
        /// How long a requester waits for a reply. This stand-in answers within the call, so the
        /// value is kept for its callers only.
        /// </summary>
        public static TimeSpan RECV_TIMEOUT_FOR_GET = TimeSpan.FromSeconds(10);
    }

    public sealed class ResponderManager : IDisposable
    {
        private static readonly Dictionary<string, ResponderManager> Channels = new Dictionary<string, ResponderManager>();

        private readonly Dictionary<string, Func<object, object>> lookups = new Dictionary<string, Func<object, object>>();
        private string channel;

        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Registers the object's public one-argument methods under their names.
        /// </summary>
        public void AddLookups(object target)
        {
            foreach (MethodInfo method in target.GetType().GetMethods(Declared))
            {
                if (method.GetParameters().Length == 1 && method.ReturnType != typeof(void) && !method.IsSpecialName)
                    lookups[method.Name] = request => method.Invoke(target, new[] { request });
            }
        }

        /// <summary>
        /// Registers the object's public readable properties under their names.
        /// </summary>
        public void AddProperties(object target)
        {
            foreach (PropertyInfo property in target.GetType().GetProperties(Declared))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    lookups[property.Name] = request => property.GetValue(target);
            }
        }

        /// <summary>
        /// Puts the responder on the named channel of this process (host null); false when the
        /// channel already has one.
        /// </summary>
        public bool Start(string channelName, string host)
        {
            if (host != null || channel != null || Channels.ContainsKey(channelName))
                return false;
            Channels[channelName] = this;
            channel = channelName;
            return true;
        }

        internal static object Answer(string channelName, string name, object request)
        {
            ResponderManager responder;
            Func<object, object> lookup;
            if (channelName == null || !Channels.TryGetValue(channelName, out responder) ||
                !responder.lookups.TryGetValue(name, out lookup))
                return null;
            try
            {
                return lookup(request);
            }
            catch (Exception e)
            {
                Logger.Warning("Lookup {0} on {1} failed: {2}", name, channelName, e.InnerException ?? e);
                return null;
            }
        }

        public void Dispose()
        {
            if (channel != null && Channels[channel] == this)
                Channels.Remove(channel);
            channel = null;
        }
    }

    public sealed class RequesterManager : IDisposable
    {
        private string channel;

        /// <summary>
        /// Joins the named channel of this process (host null).
        /// </summary>
        public bool Start(string channelName, string host)
        {
            if (host != null)
                return false;
            channel = channelName;
            return true;
        }

        /// <summary>
        /// Runs the named method of the channel's responder; null when none answers.
        /// </summary>
        public object Lookup(string name, object request)
        {
            return ResponderManager.Answer(channel, name, request);
        }

        public void Dispose()
        {
            channel = null;
        }
    }
}
