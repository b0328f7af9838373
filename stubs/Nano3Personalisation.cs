// Stand-in for the personalisation module, which can't be had: its names, the attributes of an
// HMI configuration, and the My Menu list, worked out from the model in the kernel.
using System.Collections.Generic;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Files;

namespace Nano3Personalisation
{
    public static class PersonalisationCte
    {
        public static string GetAttributeHidden()
        {
            return "Hidden";
        }

        public static string GetAttributeValRank()
        {
            return "ValRank";
        }

        // The name under which the file's HMI configuration is registered in the kernel.
        public static string GetConfigurationHMIFromFile(string fileName)
        {
            return "HMI#" + fileName;
        }
    }

    public static class ParameterTool
    {
        public static IAttribute GetAttribute(string configuration, string parameterPath, string attributeName, Kernel kernel)
        {
            ParametersManagerBrick brick = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(configuration);
            return brick.GetElement(parameterPath + "|ATB#" + attributeName) as IAttribute;
        }
    }

    public class PersonalisationHMIDataManager
    {
        public PersonalisationHMIDataManager(Kernel kernel)
        {
            this.kernel = kernel;
        }

        // Registers as "ParamList" the paths of the My Menu parameters that are not hidden.
        public void FieldParamListFromMyMenuList()
        {
            IFileContent myMenu = kernel.ElementsProvider.GetElement<IFileContent>("MyMenuList");
            List<string> paramList = new List<string>();
            foreach (FileContentElement element in myMenu.GetContent())
            {
                string path = element.GetAttribute().AsString();
                IAttribute hidden = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(myMenu.GetName()), path, PersonalisationCte.GetAttributeHidden(), kernel);
                if ((hidden != null) && !hidden.AsBoolean())
                {
                    paramList.Add(path);
                }
            }
            kernel.ElementsProvider.Register("ParamList", paramList);
        }

        private Kernel kernel;
    }
}
