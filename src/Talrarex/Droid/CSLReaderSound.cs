/*
 * The reader beeps: Initialization prepares the tone generator once at start, and SystemSound
 * plays 1 for a single decode (barcode or camera), 2 for an inventory round with no new tag and
 * 3 for an inventory round that brought a new tag.
 */
using Android.Media;
using MelvaRix.Interface;

namespace Talrarex.Droid
{
    public class CSLReaderSound : ISystemSound
    {
        private static ToneGenerator _toneGenerator;

        public static void Initialization()
        {
            _toneGenerator = new ToneGenerator(Stream.Notification, 100);
        }

        public void SystemSound(int id)
        {
            switch (id)
            {
                case 1:
                    _toneGenerator?.StartTone(Tone.PropBeep, 100);
                    break;
                case 2:
                    _toneGenerator?.StartTone(Tone.PropAck, 50);
                    break;
                case 3:
                    _toneGenerator?.StartTone(Tone.PropBeep2, 150);
                    break;
            }
        }
    }
}
