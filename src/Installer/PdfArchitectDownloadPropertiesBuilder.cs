/*
 * Produces PDF Architect download settings for three offer variants. Each method builds a base URL
 * from a variant-specific download id and attaches the same Uid, Wid and Partner values. The Ts
 * variant goes through the B2B base URL helper, so it differs from the B2B variant only in the id
 * it passes.
 */
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public class PdfArchitectDownloadPropertiesBuilder
    {
        public PdfArchitectDownloadProperties GetPdfArchitectDownloadPropertiesB2C()
        {
            return new PdfArchitectDownloadProperties(PdfArchitectDownloadConstants.GetPdfArchitect9B2CBaseUrl("YOUR-B2C-DOWNLOAD-ID")) { Uid = "1006694", Wid = "6800", Partner = "Architect_Creator_SEO" };
        }

        public PdfArchitectDownloadProperties GetPdfArchitectDownloadPropertiesB2B()
        {
            return new PdfArchitectDownloadProperties(PdfArchitectDownloadConstants.GetPdfArchitect9B2BBaseUrl("YOUR-B2B-DOWNLOAD-ID")) { Uid = "1006694", Wid = "6800", Partner = "Architect_Creator_SEO" };
        }

        public PdfArchitectDownloadProperties GetPdfArchitectDownloadPropertiesTs()
        {
            return new PdfArchitectDownloadProperties(PdfArchitectDownloadConstants.GetPdfArchitect9B2BBaseUrl("YOUR-TS-DOWNLOAD-ID")) { Uid = "1006694", Wid = "6800", Partner = "Architect_Creator_SEO" };
        }
    }
}
