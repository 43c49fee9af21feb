/*
 * Creates banner managers; each call constructs a new BannerManager, so no two callers share an
 * instance.
 */
using taldario.Banners;

namespace taldario.PDFCreator.Setup.GUI.Banners
{
    public interface IBannerManagerFactory
    {
        IBannerManager BuildBannerManager(string languageIso2);
    }

    public class BannerManagerFactory : IBannerManagerFactory
    {
        public IBannerManager BuildBannerManager(string languageIso2)
        {
            return new BannerManager();
        }
    }
}
