/*
 * Body for a button click on an ad; clickType is set to ON_BUTTON and buttonType names the button.
 */
namespace Evmera.Communication.Models
{
    internal sealed class PostButtonClickImpression
    {
        public string accessToken { get; set; }
        public string adId { get; set; }
        public ClickType clickType { get; set; }
        public ClickButtonType buttonType { get; set; }
    }
}
