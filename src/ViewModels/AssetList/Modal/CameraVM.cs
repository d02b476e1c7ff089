/*
 * Hands a camera-scanned string to a RegisterWithReaderVM that this class creates itself;
 * exceptions only go to the console, and the result is always true.
 */
using System;
using System.Threading.Tasks;
using MelvaRix.Abstract.VM;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class CameraVM : CameraBaseVM
    {
        private RegisterWithReaderVM _registerwithReaderVM = new RegisterWithReaderVM();
        public Task<bool> PassData(string ascii_format)
        {
            try
            {
                _registerwithReaderVM.CameraEvaluator(ascii_format);
            }
            catch (Exception ex)
            {

                Console.WriteLine("Ex: " + ex.Message);
            }

            return Task.FromResult(true);
        }
    }
}
