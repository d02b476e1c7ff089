/*
 * Plays a system sound selected by an integer id.
 */
namespace MelvaRix.Interface
{
    public interface ISystemSound
    {
        void SystemSound(int id);
    }
}
