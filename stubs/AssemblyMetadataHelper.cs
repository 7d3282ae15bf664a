/*
 * Stand-in for the unmanaged metadata dispenser that AssemblyMetadataHelper wraps, which can't be
 * had here: a scope opened on a file reads its metadata with System.Reflection.Metadata and keeps
 * the image in memory until it is released, so attribute blobs handed out stay readable until then.
 * An attribute's blob is handed out only when its constructor's first argument is a string or a
 * System.Type (stored as its name); any other attribute is found with no blob, as it holds no
 * string value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace Microsoft.VisualStudio.Silverlight
{
    public sealed class AssemblyNameVersion
    {
        public AssemblyNameVersion(string name, Version version)
        {
            this.Name = name;
            this.Version = version;
        }

        public string Name { get; }

        public Version Version { get; }
    }

    public static class AssemblyMetadataHelper
    {
        private const int S_FALSE = 1;

        public interface IMetaDataDispenserEx
        {
        }

        public interface IMetaDataAssemblyImport
        {
            int GetAssemblyFromScope();
        }

        public interface IMetaDataImport
        {
            int GetCustomAttributeByName(int token, string name, out IntPtr data, out uint size);
        }

        public static IMetaDataDispenserEx GetDispenser()
        {
            return new Dispenser();
        }

        /// <summary>
        /// Opens a metadata scope on the file, or gives null when the file can't be read or holds
        /// no metadata.
        /// </summary>
        public static IMetaDataAssemblyImport OpenScope(IMetaDataDispenserEx dispenser, string path)
        {
            PEReader peReader = null;
            try
            {
                peReader = new PEReader(File.OpenRead(path), PEStreamOptions.PrefetchEntireImage);
                if (peReader.HasMetadata)
                {
                    return new Scope(peReader);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            peReader?.Dispose();
            return null;
        }

        public static AssemblyNameVersion[] GetAssemblyReferenceNameVersion(IMetaDataAssemblyImport import)
        {
            System.Reflection.Metadata.MetadataReader reader = ((Scope)import).Reader;
            return reader.AssemblyReferences
                .Select(handle => reader.GetAssemblyReference(handle))
                .Select(reference => new AssemblyNameVersion(reader.GetString(reference.Name), reference.Version))
                .ToArray();
        }

        /// <summary>
        /// Reads the first fixed argument of a custom attribute blob as a string: the blob starts
        /// with the 0x0001 prolog and the string is a packed length and UTF-8 bytes.
        /// </summary>
        public static unsafe bool TryReadMetadataString(IntPtr data, uint size, out string value)
        {
            value = null;
            try
            {
                var blob = new BlobReader((byte*)data, (int)size);
                if (blob.ReadUInt16() != 1)
                {
                    return false;
                }
                value = blob.ReadSerializedString();
            }
            catch (BadImageFormatException)
            {
                value = null;
            }
            return value != null;
        }

        public static void ReleaseAssemblyImport(IMetaDataAssemblyImport import)
        {
            ((Scope)import).Dispose();
        }

        public static void ReleaseDispenser(IMetaDataDispenserEx dispenser)
        {
            // The dispenser holds nothing; each scope releases its own image.
        }

        private sealed class Dispenser : IMetaDataDispenserEx
        {
        }

        private sealed class Scope : IMetaDataAssemblyImport, IMetaDataImport, IDisposable
        {
            private readonly PEReader peReader;

            public Scope(PEReader peReader)
            {
                this.peReader = peReader;
                this.Reader = peReader.GetMetadataReader();
            }

            public System.Reflection.Metadata.MetadataReader Reader { get; }

            public int GetAssemblyFromScope()
            {
                return MetadataTokens.GetToken(EntityHandle.AssemblyDefinition);
            }

            public unsafe int GetCustomAttributeByName(int token, string name, out IntPtr data, out uint size)
            {
                data = IntPtr.Zero;
                size = 0;
                foreach (CustomAttributeHandle handle in this.Reader.GetCustomAttributes(MetadataTokens.EntityHandle(token)))
                {
                    CustomAttribute attribute = this.Reader.GetCustomAttribute(handle);
                    if (this.GetAttributeTypeName(attribute.Constructor) == name)
                    {
                        if (!this.FirstArgumentIsString(attribute.Constructor))
                        {
                            return 0;
                        }
                        BlobReader blob = this.Reader.GetBlobReader(attribute.Value);
                        data = (IntPtr)blob.StartPointer;
                        size = (uint)blob.Length;
                        return 0;
                    }
                }
                return S_FALSE;
            }

            public void Dispose()
            {
                this.peReader.Dispose();
            }

            private string GetAttributeTypeName(EntityHandle constructor)
            {
                return this.GetTypeName(constructor.Kind == HandleKind.MethodDefinition
                    ? this.Reader.GetMethodDefinition((MethodDefinitionHandle)constructor).GetDeclaringType()
                    : this.Reader.GetMemberReference((MemberReferenceHandle)constructor).Parent);
            }

            private bool FirstArgumentIsString(EntityHandle constructor)
            {
                BlobReader signature = this.Reader.GetBlobReader(constructor.Kind == HandleKind.MethodDefinition
                    ? this.Reader.GetMethodDefinition((MethodDefinitionHandle)constructor).Signature
                    : this.Reader.GetMemberReference((MemberReferenceHandle)constructor).Signature);
                signature.ReadSignatureHeader();
                if (signature.ReadCompressedInteger() == 0)
                {
                    return false;
                }
                signature.ReadSignatureTypeCode(); // the constructor's return type, void

                // A System.Type argument is stored in the blob as its type's name.
                SignatureTypeCode first = signature.ReadSignatureTypeCode();
                return first == SignatureTypeCode.String
                    || (first == SignatureTypeCode.TypeHandle && this.GetTypeName(signature.ReadTypeHandle()) == "System.Type");
            }

            private string GetTypeName(EntityHandle type)
            {
                if (type.Kind == HandleKind.TypeDefinition)
                {
                    TypeDefinition definition = this.Reader.GetTypeDefinition((TypeDefinitionHandle)type);
                    return this.FullName(definition.Namespace, definition.Name);
                }
                if (type.Kind != HandleKind.TypeReference)
                {
                    return null;
                }
                TypeReference reference = this.Reader.GetTypeReference((TypeReferenceHandle)type);
                return this.FullName(reference.Namespace, reference.Name);
            }

            private string FullName(StringHandle ns, StringHandle name)
            {
                return ns.IsNil ? this.Reader.GetString(name) : this.Reader.GetString(ns) + "." + this.Reader.GetString(name);
            }
        }
    }
}
