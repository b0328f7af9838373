// Stand-in for the host program, the parameters manager that loads the encoder: only the members
// that the encoder calls, and what the host's part needs to fill them.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.Architecture
{
    // A parameter model: its elements by path.
    public class ParametersManagerBrick
    {
        public object GetElement(string path)
        {
            object element;
            elements.TryGetValue(path, out element);
            return element;
        }

        public void Register(string path, object element)
        {
            elements[path] = element;
        }

        private Dictionary<string, object> elements = new Dictionary<string, object>();
    }

    // The kernel's registered elements, such as bricks, by name.
    public class ElementsProvider
    {
        public T GetElement<T>(string name)
        {
            object element;
            elements.TryGetValue(name, out element);
            return (T)element;
        }

        public void Register(string name, object element)
        {
            elements[name] = element;
        }

        private Dictionary<string, object> elements = new Dictionary<string, object>();
    }

    public class Kernel
    {
        public ElementsProvider ElementsProvider { get; } = new ElementsProvider();
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        bool AsBoolean();
        string AsString();
        void ChangeFromString(object sender, string value);
    }

    public class StringAttribute : IAttribute
    {
        public StringAttribute(string value)
        {
            this.value = value;
        }

        public bool AsBoolean()
        {
            return bool.Parse(value);
        }

        public string AsString()
        {
            return value;
        }

        public void ChangeFromString(object sender, string value)
        {
            this.value = value;
        }

        private string value;
    }
}

namespace ParametersManager.Valorizations.Files
{
    public abstract class FileEncoder
    {
        public abstract byte[] EncodeContent(IFileContent fileToEncode);
        public abstract bool CanWriteData(IFileContent fileToWriteOn, byte[] fileData);
        public abstract void WriteInFile(IFileContent fileToEncode, byte[] fileData);

        // The host hands its kernel to each encoder that it loads.
        public void SetKernel(ParametersManager.Architecture.Kernel kernel)
        {
            this.kernel = kernel;
        }

        protected ParametersManager.Architecture.Kernel kernel;
    }

    public interface IFileContent
    {
        IList<FileContentElement> GetContent();
        string GetName();
    }

    public class FileContent : IFileContent
    {
        public FileContent(string name, IList<FileContentElement> content)
        {
            this.name = name;
            this.content = content;
        }

        public IList<FileContentElement> GetContent()
        {
            return content;
        }

        public string GetName()
        {
            return name;
        }

        private string name;
        private IList<FileContentElement> content;
    }

    // An element of a file: its attribute holds the parameter's path.
    public class FileContentElement
    {
        public FileContentElement(IAttribute attribute)
        {
            this.attribute = attribute;
        }

        public IAttribute GetAttribute()
        {
            return attribute;
        }

        private IAttribute attribute;
    }
}

namespace ParametersManager.Valorizations.Tables
{
    public static class BitField
    {
        // byteWord: positions in bytes of 8 bits, else in 16-bit words.
        public static void RetrievePosition(ushort rank, ref int wordPosition, ref int bitPosition, bool byteWord)
        {
            int wordSize = byteWord ? 8 : 16;
            wordPosition = rank / wordSize;
            bitPosition = rank % wordSize;
        }

        public static byte Disable(ref byte value, byte bit)
        {
            value = (byte)(value & ~(1 << bit));
            return value;
        }

        public static bool IsTrue(byte value, byte bit)
        {
            return (value & (1 << bit)) != 0;
        }
    }
}
