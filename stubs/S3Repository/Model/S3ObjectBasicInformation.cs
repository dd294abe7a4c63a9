// Stand-in for the S3Repository library (not served): an object of the bucket ("Folder/file" as Name) and a
// link that downloads it. Two objects are equal when their file names, without the folder, are.
using System;

namespace S3Repository.Model
{
    public class S3ObjectBasicInformation
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime ModificationDate { get; set; }
        public string Link { get; set; }

        private string FileName => Name.Substring(Name.LastIndexOf('/') + 1);

        public override bool Equals(object obj) => obj is S3ObjectBasicInformation other && FileName == other.FileName;

        public override int GetHashCode() => FileName.GetHashCode();
    }
}
