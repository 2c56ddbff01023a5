/*
 * Adds a settable PubName string to EParams; construction defers to base.
 */
using OBRIRIO.WEB.Shared.Models;

namespace Beltetro.Pages
{
    public class FilterParam : EParams
    {
        public string PubName { get; set; }
        public FilterParam()
            : base()
        {

        }
    }
}
