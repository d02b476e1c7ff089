// Stand-in for Mono.Android's Android.Media tone generator: this machine has no speaker, so a tone is a no-op.
namespace Android.Media
{
    public enum Stream
    {
        Notification = 5
    }

    public enum Tone
    {
        PropBeep = 27,
        PropAck = 25,
        PropBeep2 = 28
    }

    public class ToneGenerator
    {
        public ToneGenerator(Stream streamType, int volume)
        {
        }

        public bool StartTone(Tone toneType, int durationMs)
        {
            return true;
        }
    }
}
