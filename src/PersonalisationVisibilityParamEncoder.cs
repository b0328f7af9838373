/*
 * Converts a file's list of parameter entries to and from a compact byte block in which each
 * parameter's hidden flag is one bit. EncodeContent writes the entry count, a reserved byte, and
 * then bit bytes preset to 255; a hidden parameter gets its bit disabled at a position taken from
 * its rank attribute. CanWriteData compares an incoming block's length with the length derived
 * from the entry count, and relaxes that check when the extra-data parameter model reports
 * downgraded communication. WriteInFile reads the bits back into the hidden attributes. When an
 * attribute changes and the file name ends in '0', it rebuilds the HMI parameter list.
 */
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Files;
using ParametersManager.Valorizations.Tables;
using System;
using System.Collections.Generic;
using Nano3Personalisation;

namespace PersonalisationVisibilityNode
{
    /// <summary>
    /// This class defines file encoding for ATV12 Personalisation Visibility.
    /// It encodes the hidden attributes of the file parameters as a bit field.
    /// </summary>
    public class PersonalisationVisibilityParamEncoder : FileEncoder
    {

        private bool DowngradedCom(ParametersManager.Architecture.ParametersManagerBrick envPm)
        {
            // The element is cast directly, so an element at this path that is not an IAttribute
            // throws InvalidCastException.
            IAttribute att = (IAttribute)envPm.GetElement(downgradedComPath);
            return att.AsBoolean();
        }

        private string DowngradedMode(ParametersManager.Architecture.ParametersManagerBrick envPm)
        {
            IAttribute att = (IAttribute)envPm.GetElement(downgradedModePath);
            return att.AsString();
        }

        public override byte[] EncodeContent(IFileContent fileToEncode)
        {
            IList<FileContentElement> allAttributeInFile = fileToEncode.GetContent();
            // Two header bytes plus one byte per eight entries, rounded up to an even length. For
            // example, 20 entries give 20/8+2 = 4 bytes, and 10 entries give 1+2 = 3, which is
            // bumped to 4.
            int block4BytesCount = allAttributeInFile.Count / 8 + 2;
            if (block4BytesCount % 2 != 0)
            {
                block4BytesCount++;
            }
            byte[] tabToReturnAsByteFile = new byte[block4BytesCount];
            // Convert.ToByte throws OverflowException for more than 255 entries, so the count must
            // fit in this single byte.
            tabToReturnAsByteFile[0] = Convert.ToByte(allAttributeInFile.Count);

            /* Additionnal word for extra data (Com, battery ...)*/
            tabToReturnAsByteFile[1] = 0;

            //Set 0xFF on all bytes to NOP
            for (int wordCount = 2; wordCount < block4BytesCount; wordCount++) //Start at 2 because we skip word address on the 2 different bytes.
            {
                // Every parameter starts with its bit set. Only hidden parameters are changed
                // below, so entries that are skipped or not hidden stay set.
                tabToReturnAsByteFile[wordCount] = 255;
            }

            int wordPosition = 0;
            int bitPosition = 0;

            foreach (FileContentElement attributeFromFile in allAttributeInFile)
            {
                IAttribute attributePath = attributeFromFile.GetAttribute();
                // The hidden flag and the rank are both looked up in the configuration that
                // PersonalisationCte derives from this file's name, using the entry's path string
                // as the key.
                IAttribute attributeHidden = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(fileToEncode.GetName()), attributePath.AsString(), PersonalisationCte.GetAttributeHidden(), kernel);
                IAttribute attributeBitField = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(fileToEncode.GetName()), attributePath.AsString(), PersonalisationCte.GetAttributeValRank(), kernel);
                // Parameters without a hidden or rank attribute keep their bit set.
                if ((attributeHidden == null) || (attributeBitField == null))
                {
                    continue;
                }
                // ushort.Parse throws if the rank attribute is not a plain unsigned number up to
                // 65535.
                ushort uBitField = ushort.Parse(attributeBitField.AsString());

                // Converts the rank into a byte index and a bit index within the bit area. The two
                // header bytes are added afterwards so the index lines up with the array.
                BitField.RetrievePosition(uBitField, ref wordPosition, ref bitPosition, true);
                wordPosition += 2;

                byte currentValideByte = tabToReturnAsByteFile[wordPosition];
                if (attributeHidden.AsBoolean())
                {
                    // BitField.Disable is given the current byte and returns the updated byte,
                    // which is stored back into the same slot.
                    tabToReturnAsByteFile[wordPosition] = BitField.Disable(ref currentValideByte, (byte)bitPosition);
                }
            }
            Trace(fileToEncode, tabToReturnAsByteFile);
            return tabToReturnAsByteFile;
        }

        public override bool CanWriteData(IFileContent fileToWriteOn, byte[] fileData)
        {
            bool canWriteData = false;
            int dataByteCount = fileData.Length;
            // Uses the same length formula as EncodeContent, so a block produced by EncodeContent
            // for this file passes the first check below.
            int block4BytesCount = fileToWriteOn.GetContent().Count / 8 + 2;
            if (block4BytesCount % 2 != 0)
            {
                block4BytesCount++;
            }

            if (dataByteCount != 0 && dataByteCount == block4BytesCount)
            {
                canWriteData = true;
            }
            else
            {
                // Only reached on a length mismatch. The communication state is read from the
                // extra-data parameter model, not from the file.
                ParametersManager.Architecture.ParametersManagerBrick myEnv = kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(extraDataPM);
                if (DowngradedCom(myEnv))
                {
                    switch (DowngradedMode(myEnv))
                    {
                        // DRIVE_SUP accepts blocks at least as long as expected. The expected
                        // length is always at least 2, so an empty block is still rejected here.
                        case "DRIVE_SUP":
                            if (dataByteCount >= block4BytesCount)
                            {
                                canWriteData = true;
                            }
                            break;
                        // DRIVE_LESS accepts non-empty blocks no larger than expected, and
                        // WriteInFile then reads only the part the data covers. Any other mode
                        // rejects a size mismatch.
                        case "DRIVE_LESS":
                            if ((dataByteCount != 0) && (dataByteCount <= block4BytesCount))
                            {
                                canWriteData = true;
                            }
                            break;
                    }
                }
            }
            return canWriteData;
        }

        //Data are smaller or equal to file size. We adapt attribute of file to data.
        public override void WriteInFile(IFileContent fileToEncode, byte[] fileData)
        {
            IList<FileContentElement> allAttributeInFile = fileToEncode.GetContent();
            int numberOfWordPosition = 0;
            int numberOfBitPosition = 0;

            bool needPersonnalisationRefresh = false;

            foreach (FileContentElement attributeFromFile in allAttributeInFile)
            {
                IAttribute attributePath = attributeFromFile.GetAttribute();
                IAttribute attributeHidden = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(fileToEncode.GetName()), attributePath.AsString(), PersonalisationCte.GetAttributeHidden(), kernel);
                IAttribute attributeBitField = ParameterTool.GetAttribute(PersonalisationCte.GetConfigurationHMIFromFile(fileToEncode.GetName()), attributePath.AsString(), PersonalisationCte.GetAttributeValRank(), kernel);
                if ((attributeHidden != null) && (attributeBitField != null))
                {
                    ushort uBitField = ushort.Parse(attributeBitField.AsString());

                    BitField.RetrievePosition(uBitField, ref numberOfWordPosition, ref numberOfBitPosition, true);
                    numberOfWordPosition += 2; //Skip Addr_H, Addr_L
                    // The limit comes from the count byte inside the incoming data, not from this
                    // file's entries. For example, fileData[0] = 10 gives 10/8+1 = 2, so only byte
                    // 2 is read, while 16 gives 3 and allows bytes 2 and 3.
                    if (numberOfWordPosition <= ((fileData[0] / 8) + 1))
                    {
                        // A bit that IsTrue reports as false makes the parameter hidden. This
                        // mirrors EncodeContent, where hidden parameters get Disable.
                        bool isEnable = !BitField.IsTrue(fileData[numberOfWordPosition], (byte)numberOfBitPosition); //Enable is !Disable
                        if (isEnable != attributeHidden.AsBoolean())
                        {
                            // Only attributes whose value actually differs are rewritten, and each
                            // such change marks the refresh as needed.
                            attributeHidden.ChangeFromString(this, isEnable.ToString());
                            needPersonnalisationRefresh = true;
                        }
                    }
                }
            }
            Trace(fileToEncode, fileData);
            if (needPersonnalisationRefresh)
            {
                PersonalisationHMIDataManager myDataManager = new PersonalisationHMIDataManager(kernel);
                // The Length check keeps the last-character lookup from indexing an empty name.
                if ((fileToEncode.GetName().Length != 0) && (fileToEncode.GetName()[fileToEncode.GetName().Length - 1] == '0'))
                {
                    myDataManager.FieldParamListFromMyMenuList();
                }
            }
        }

        private void Trace(IFileContent fileToEncode, byte[] fileData)
        {
            string display = string.Empty;
            for (int i = 0; i < fileData.Length; i++)
            {
                // Each byte is written in decimal followed by a space, so {3, 255} becomes "3 255
                // ".
                display += String.Format("{0} ", fileData[i]);
            }
        }

        /// <summary>
        /// Key passed to ElementsProvider.GetElement to find the parameter model that CanWriteData
        /// reads its communication state from.
        /// </summary>
        private string extraDataPM = "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        /// <summary>
        /// Path inside that parameter model to the boolean that switches on the relaxed size checks
        /// in CanWriteData.
        /// </summary>
        private string downgradedComPath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";
        private string downgradedModePath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";
    }
}
