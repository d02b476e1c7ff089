/*
 * Passes a camera-read string to a ScanTagsVM owned by this view model. It catches only what that
 * call throws synchronously, and it always returns a completed true.
 */
using MelvaRix.Utilities;
using System;
using System.Threading.Tasks;

namespace MelvaRix.ViewModels.AssetAudit.Modal.AuditListTab
{
	public class CameraVM : CameraBaseVM
	{
		private ScanTagsVM _scanTagsvm = new ScanTagsVM();
		public CameraVM()
		{
		}

		public Task<bool> PassData(string ascii_format)
		{
			try
			{
				_scanTagsvm.CameraEvaluator(ascii_format);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Ex: " + ex.Message);
			}

			return Task.FromResult(true);
		}
	}
}
