// Stand-in for the Autodesk Vault client library: the web service data types the client reads.
using System;

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>
    /// Keeps only the members the client reads; the library's File has many more, such as its size.
    /// </summary>
    public class File
    {
        public long Id { get; set; }
        public long MasterId { get; set; }
        public long FolderId { get; set; }
        public string Name { get; set; }
        public int VerNum { get; set; }
        public bool Locked { get; set; }
        public bool CheckedOut { get; set; }
        public DateTime CkInDate { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreateUserName { get; set; }
        public long CkOutUserId { get; set; }
    }

    public class Folder
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsLib { get; set; }
    }

    public class PropDef
    {
        public long Id { get; set; }
        public string SysName { get; set; }
    }

    public class PropInst
    {
        public long EntityId { get; set; }
        public long PropDefId { get; set; }
        public object Val { get; set; }
    }

    public class BOM
    {
        public BOMComp[] CompArray { get; set; }
        public BOMInst[] InstArray { get; set; }
    }

    public class BOMComp
    {
        public long Id { get; set; }
        public long XRefId { get; set; }
        public XRefTypeEnum XRefTyp { get; set; }
    }

    public class BOMInst
    {
        public long Id { get; set; }
        public BOMStructureOverrideEnum BOMStructOverde { get; set; }
    }

    public class FileAssoc
    {
        public File ParFile { get; set; }
        public File CldFile { get; set; }
    }

    public class FileAssocArray
    {
        public FileAssoc[] FileAssocs { get; set; }
    }

    public class User
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public enum XRefTypeEnum
    {
        kXRefTypeNormal = 1,
        kXRefTypeAttachmentOnly = 2
    }

    public enum BOMStructureOverrideEnum
    {
        None = 0,
        kXRefComponentOverrideType = 1
    }

    /// <summary>
    /// The library's enum also has Attachment and All; this stub has only None and Dependency.
    /// </summary>
    public enum FileAssociationTypeEnum
    {
        None = 0,
        Dependency = 1
    }
}
