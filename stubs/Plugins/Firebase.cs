// Stand-in for the Firebase Unity SDK (app dependency check, Analytics, Messaging): keeps what it is sent.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public sealed class FirebaseApp
    {
        /// <summary>Nothing is missing on this host: the check answers available.</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; }
        public string Value { get; }
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>The user properties set, and every event logged in order, for tests to read.</summary>
        public static readonly Dictionary<string, string> UserProperties = new();
        public static readonly List<(string Name, Parameter[] Parameters)> Events = new();

        public static void SetUserProperty(string name, string property) { lock (UserProperties) UserProperties[name] = property; }

        public static void LogEvent(string name, params Parameter[] parameters) { lock (Events) Events.Add((name, (Parameter[])parameters?.Clone())); }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; internal set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; internal set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; internal set; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        internal static void RaiseToken(string token) => TokenReceived?.Invoke(null, new TokenReceivedEventArgs { Token = token });
        internal static void RaiseMessage(string from) => MessageReceived?.Invoke(null, new MessageReceivedEventArgs { Message = new FirebaseMessage { From = from } });
    }
}

namespace UnityHost
{
    /// <summary>Host side of Firebase Messaging: delivers a registration token or a message to the subscribers.</summary>
    public static class Push
    {
        public static void Token(string token) => Firebase.Messaging.FirebaseMessaging.RaiseToken(token);
        public static void Message(string from) => Firebase.Messaging.FirebaseMessaging.RaiseMessage(from);
    }
}
