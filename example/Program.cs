/*
 * Builds a small parameter model and runs the visibility encoder on it. The encoder first turns
 * the My Menu file into a block, then checks two blocks for size, then writes a block back. The
 * program prints each parameter's Hidden flag and the rebuilt list. BuildModel is shared with the
 * tests, so the same 16 ranks and hidden flags drive both. The encoder is handed the kernel before
 * any of its three calls, as the host does.
 */
using System;
using System.Collections.Generic;
using Nano3Personalisation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Files;
using PersonalisationVisibilityNode;

namespace Example
{
    // The start: does the host's part, then runs the encoder's three jobs and prints what they give.
    public static class Program
    {
        public static void Main()
        {
            // downgradedCom is false, so the DRIVE_LESS mode plays no part: the tests expect only
            // the exact size to pass the write check.
            Kernel kernel = BuildModel("PersonalisationVisibility0", false, "DRIVE_LESS");
            IFileContent file = kernel.ElementsProvider.GetElement<IFileContent>("MyMenuList");
            PersonalisationVisibilityParamEncoder encoder = new PersonalisationVisibilityParamEncoder();
            encoder.SetKernel(kernel);

            // The tests expect 16 0 222 123 here. Byte 0 holds the count and byte 1 holds 0. Each
            // later byte covers eight ranks, with bit rank % 8 cleared for a hidden parameter:
            // ranks 0 and 5 clear bits 0 and 5 of 255 to give 222, and ranks 10 and 15 clear bits
            // 2 and 7 to give 123.
            byte[] block = encoder.EncodeContent(file);
            Console.WriteLine("Encoded block: " + string.Join(" ", block));
            Console.WriteLine("Can write it: " + encoder.CanWriteData(file, block));
            Console.WriteLine("Can write 16 0, out of downgraded communication: " + encoder.CanWriteData(file, new byte[] { 16, 0 }));

            // 15 keeps ranks 0 to 3 visible and hides 4 to 7; 240 hides 8 to 11 and keeps 12 to
            // 15. The test on the same bytes expects Hidden True for ranks 4 to 11.
            encoder.WriteInFile(file, new byte[] { 16, 0, 15, 240 });
            Console.WriteLine("After writing 16 0 15 240:");
            foreach (FileContentElement element in file.GetContent())
            {
                string path = element.GetAttribute().AsString();
                // The flag is read from the brick named after the file, not from the file element,
                // which holds only the path.
                IAttribute hidden = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(file.GetName()), path, PersonalisationCte.GetAttributeHidden(), kernel);
                Console.WriteLine(path + " Hidden " + hidden.AsString());
            }
            // string.Join throws on a null list. The list is set here only because a flag flips in
            // a file whose name ends in '0'; after this write it should hold P0 to P3 and P12 to
            // P15.
            Console.WriteLine("My Menu: " + string.Join(" ", kernel.ElementsProvider.GetElement<List<string>>("ParamList")));
        }

        // The host's part: the encoder's extra data, an HMI brick of 16 parameters of ranks 0 to 15,
        // those of rank 0, 5, 10 and 15 hidden, and the file, registered as the My Menu.
        public static Kernel BuildModel(string fileName, bool downgradedCom, string downgradedMode)
        {
            Kernel kernel = new Kernel();
            ParametersManagerBrick extraData = new ParametersManagerBrick();
            // bool.ToString stores "False" or "True", the strings that StringAttribute.AsBoolean
            // parses back.
            extraData.Register("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value", new StringAttribute(downgradedCom.ToString()));
            extraData.Register("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value", new StringAttribute(downgradedMode));
            kernel.ElementsProvider.Register("ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel", extraData);

            ParametersManagerBrick hmi = new ParametersManagerBrick();
            List<FileContentElement> content = new List<FileContentElement>();
            for (int rank = 0; rank < 16; rank++)
            {
                string path = "PRM#P" + rank;
                // The flag is stored as "True" or "False" text, so it goes through bool.Parse when
                // read as a boolean.
                hmi.Register(path + "|ATB#" + PersonalisationCte.GetAttributeHidden(), new StringAttribute((rank % 5 == 0).ToString()));
                hmi.Register(path + "|ATB#" + PersonalisationCte.GetAttributeValRank(), new StringAttribute(rank.ToString()));
                // Elements are added in rank order, so the file lists P0 to P15 in that order.
                content.Add(new FileContentElement(new StringAttribute(path)));
            }
            // The brick's name is derived from fileName, so reads must use the same file name to
            // find these flags.
            kernel.ElementsProvider.Register(PersonalisationCte.GetConfigurationHMIFromFile(fileName), hmi);
            kernel.ElementsProvider.Register("MyMenuList", new FileContent(fileName, content));
            return kernel;
        }
    }
}
