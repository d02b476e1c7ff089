/*
 * Declares a view model with an empty constructor and no members.
 */
namespace MelvaRix.ViewModels;
class AboutVM
{
    public AboutVM() { }
}
