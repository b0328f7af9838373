/*
 * Checks the encoder's three jobs on the model from Program.BuildModel. Each test calls Start for
 * a fresh kernel, file and encoder, so registrations made by one test never reach another. A test
 * then compares the encoded bytes, the write-size verdict, or the Hidden flags and ParamList left
 * after WriteInFile. Hidden reads a flag back through ParameterTool, giving null where the
 * attribute is absent.
 */
using System.Collections.Generic;
using Example;
using Nano3Personalisation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Files;
using PersonalisationVisibilityNode;
using Xunit;

namespace Tests
{
    // The encoder as the host joins it, on the example's model: 16 parameters of ranks 0 to 15,
    // those of rank 0, 5, 10 and 15 hidden.
    public class PersonalisationVisibilityParamEncoderTests
    {
        [Fact]
        public void EncodeContent_ClearsTheBitOfEachHiddenParameter()
        {
            Start("Visibility0");
            // 0xDE is 255 with bits 0 and 5 cleared, for ranks 0 and 5. 0x7B is 255 with bits 2
            // and 7 cleared, for ranks 10 and 15.
            Assert.Equal(new byte[] { 16, 0, 0xDE, 0x7B }, encoder.EncodeContent(file));
        }

        [Fact]
        public void CanWriteData_AcceptsTheExactSize()
        {
            Start("Visibility0");
            // 4 is two header bytes plus 16 ranks at eight per byte. An all-zero array passes, so
            // the check here depends on size, not on byte 0's count.
            Assert.True(encoder.CanWriteData(file, new byte[4]));
        }

        /// <summary>
        /// Read the rows as follows. Outside downgraded communication, no other size passes.
        /// DRIVE_SUP takes 6 but not 2, DRIVE_LESS takes 2 but not 6 or 0, and any other mode takes
        /// neither.
        /// </summary>
        [Theory]
        [InlineData(false, "DRIVE_SUP", 6, false)]
        [InlineData(true, "DRIVE_SUP", 6, true)]
        [InlineData(true, "DRIVE_SUP", 2, false)]
        [InlineData(true, "DRIVE_LESS", 2, true)]
        [InlineData(true, "DRIVE_LESS", 6, false)]
        [InlineData(true, "DRIVE_LESS", 0, false)]
        [InlineData(true, "OTHER", 6, false)]
        [InlineData(true, "OTHER", 2, false)]
        public void CanWriteData_TakesAnotherSizeOnlyInDowngradedCommunicationByMode(bool downgradedCom, string downgradedMode, int size, bool accepted)
        {
            Start("Visibility0", downgradedCom, downgradedMode);
            Assert.Equal(accepted, encoder.CanWriteData(file, new byte[size]));
        }

        [Fact]
        public void WriteInFile_HidesEachParameterWhoseBitIsCleared()
        {
            Start("Visibility0");
            // 0x0F hides ranks 4 to 7 and 0xF0 hides ranks 8 to 11, so only ranks 4 to 11 end up
            // with Hidden True.
            encoder.WriteInFile(file, new byte[] { 16, 0, 0x0F, 0xF0 });
            for (int rank = 0; rank < 16; rank++)
            {
                Assert.Equal((rank >= 4 && rank < 12).ToString(), Hidden(rank));
            }
            // The list holds the visible paths in rank order.
            Assert.Equal(new List<string> { "PRM#P0", "PRM#P1", "PRM#P2", "PRM#P3", "PRM#P12", "PRM#P13", "PRM#P14", "PRM#P15" }, kernel.ElementsProvider.GetElement<List<string>>("ParamList"));
        }

        [Fact]
        public void WriteInFile_LeavesTheParametersBeyondTheCountOfByte0()
        {
            Start("Visibility0");
            // A count of 8 limits the write to ranks 0 to 7. Ranks 10 and 15 keep the True they
            // had in the model.
            encoder.WriteInFile(file, new byte[] { 8, 0, 0, 0 });
            for (int rank = 0; rank < 16; rank++)
            {
                Assert.Equal((rank < 8 || rank % 5 == 0).ToString(), Hidden(rank));
            }
        }

        [Theory]
        [InlineData("Hidden", null)]
        [InlineData("ValRank", "False")]
        public void EncodeAndWriteInFile_LeaveAParameterWithoutHiddenOrValRankAndTakeTheOthers(string missingAttribute, string hidden)
        {
            Start("Visibility0");
            // This lookup depends on GetConfigurationHMIFromFile("Visibility0") naming this brick;
            // otherwise GetElement gives null and Register throws. P1 was visible, so bit 1 is set
            // either way and the encoded block stays the same.
            kernel.ElementsProvider.GetElement<ParametersManagerBrick>("HMI#Visibility0").Register("PRM#P1|ATB#" + missingAttribute, null);
            Assert.Equal(new byte[] { 16, 0, 0xDE, 0x7B }, encoder.EncodeContent(file));
            encoder.WriteInFile(file, new byte[] { 16, 0, 0, 0 });
            // Without Hidden, the flag stays null; without ValRank, P1 is passed over and keeps
            // "False". P2 shows that the other parameters are still written.
            Assert.Equal(hidden, Hidden(1));
            Assert.Equal("True", Hidden(2));
        }

        // The My Menu list is rebuilt only when a flag flips in a file whose name ends in '0'; an
        // empty name is another name.
        [Theory]
        [InlineData("Visibility1", true)]
        [InlineData("", true)]
        [InlineData("Visibility0", false)]
        public void WriteInFile_LeavesTheMyMenuListForAnotherNameOrWhenNothingFlips(string fileName, bool flip)
        {
            Start(fileName);
            // The second block equals the encoded one, so no flag flips.
            encoder.WriteInFile(file, flip ? new byte[] { 16, 0, 0, 0 } : new byte[] { 16, 0, 0xDE, 0x7B });
            // A name never registered gives null from the stub's GetElement.
            Assert.Null(kernel.ElementsProvider.GetElement<List<string>>("ParamList"));
        }

        private void Start(string fileName, bool downgradedCom = false, string downgradedMode = "NONE")
        {
            kernel = Program.BuildModel(fileName, downgradedCom, downgradedMode);
            file = kernel.ElementsProvider.GetElement<IFileContent>("MyMenuList");
            encoder = new PersonalisationVisibilityParamEncoder();
            encoder.SetKernel(kernel);
        }

        private string Hidden(int rank)
        {
            IAttribute hidden = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(file.GetName()), "PRM#P" + rank, PersonalisationCte.GetAttributeHidden(), kernel);
            // The ?. operator turns a missing attribute into null instead of throwing.
            return hidden?.AsString();
        }

        private Kernel kernel;
        private IFileContent file;
        private PersonalisationVisibilityParamEncoder encoder;
    }
}
