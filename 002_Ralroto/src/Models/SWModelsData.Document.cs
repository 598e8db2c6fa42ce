using System.Linq;
using SolidWorks.Interop.sldworks;

namespace ralroto.Models
{
    public sealed partial class SWModelsData
    {
        /// <summary>
        /// Reads the custom properties of the model's configuration again, so typed and evaluated
        /// values match the file.
        /// </summary>
        public void UpdatePropertiesFromModel(ModelDoc2 document)
        {
            if (document == null) return;
            foreach (SolidWorksFileParameter parameter in Parameters.Where(item => !item.IsDefault))
            {
                parameter.Value = AdditionalPropertiesService.GetPropertyValue(document, name_config, parameter.Name);
                parameter.ResolvedValue = AdditionalPropertiesService.GetResolvedPropertyValue(document, name_config, parameter.Name);
                parameter.IsResolvedValueCurrent = true;
            }
            OriginalSnapshot = Clone();
        }
    }
}
