/*
 * Opens the URL passed as the command parameter through the Xamarin.Essentials Launcher, without
 * awaiting it.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Settings
{
	public class ContactUsVM
	{
		private string url;

		public ICommand NavigatorCommand => new Command(Navigator);

		private void Navigator(object obj)
		{
			url = (string) obj;
			Launcher.OpenAsync(new Uri(url));
		}
	}
}
