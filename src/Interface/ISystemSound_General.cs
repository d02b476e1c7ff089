/*
 * Plays a system sound and, unlike ISystemSound, takes no id.
 */
namespace MelvaRix.Interface
{
    interface ISystemSound_General
    {
        void SystemSound();
    }
}
