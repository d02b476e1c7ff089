/*
 * Pairs imported data of any type, held as object, with a message.
 */
namespace MelvaRix.Models
{
    public class ImportDataModel
    {
        public object ValidatedData { get; set; }
        public string Message { get; set; }
    }
}
