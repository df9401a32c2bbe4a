/*
 * Pairs a token with a merchant reference as plain settable properties for a capture request.
 */
namespace Nop.Plugin.Payments.TelviLor.Models
{
    public class TelviLorCaptureRequest
    {
        public string token { get; set; }

        public string merchantReference { get; set; }
    }
    
}
