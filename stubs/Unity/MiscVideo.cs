// Stand-in for UnityEngine.Video: a VideoPlayer keeps its url and play state; preparing is immediate and nothing is shown or heard.
namespace UnityEngine.Video
{
    /// <summary>
    /// Unity's VideoPlayer prepares over later frames, but here Prepare() completes at once and
    /// raises prepareCompleted inside the call, before it returns.
    /// </summary>
    public enum VideoAudioOutputMode { None, AudioSource, Direct }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;
        string urlField;

        public string url { get => urlField; set { if (urlField == value) return; urlField = value; isPrepared = isPlaying = false; } }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool skipOnDrop { get; set; } = true;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public void Prepare()
        {
            if (isPrepared) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
        public void Play() { Prepare(); isPlaying = true; }
        public void Pause() => isPlaying = false;
        public void Stop() => isPrepared = isPlaying = false;
    }
}
