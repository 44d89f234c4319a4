using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// представляет сервис для учёта лицензий и фич системы, которые могут быть прочитаны из конфигурационной настройки
    /// System/Framework/Features. Его задача дать ответ, является ли фича включенной. 
    /// </summary>
    public interface IServerFeaturesService
    {
        /// <summary>
        /// true, если данная фича включена в активной лицензии на сервер.
        /// </summary>
        bool IsFeatureLicensed(ServerFeature serverFeature);

        /// <summary>
        /// true, если данная фича лицензирована и включена в настройках системы. если фича описана в настройках,
        /// она является включенной, если не сказано иного. если фича описана в настройках, но не лицензирована, то false.
        /// если фича описана в настройках, она лицензирована и явно выключена, то false.
        /// </summary>
        bool IsFeatureEnabled(ServerFeature serverFeature);
    }
    
}
