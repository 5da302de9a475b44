/*
 * Immutable row for one outgoing attachment. FileOut(Out_File_DTO) copies Id, IsnRefFile, Name,
 * AttachName and Size from it, and only this assembly can create it or set Message_Id.
 */
namespace SelleVex.GeneralViewModels
{
    public sealed class Out_File_DTO
    {
        internal Out_File_DTO(int id, int countEds, string attachName, string name, long size, int isnRefFile)
        {
            Id = id;
            CountEDS = countEds;
            AttachName = attachName;
            Name = name;
            Size = size;
            IsnRefFile = isnRefFile;
        }

        public int Id { get; }
        public int CountEDS { get; }
        public string AttachName { get; }
        public string Name { get; }
        public int Message_Id { get; internal set; }
        public long Size { get; }
        public int IsnRefFile { get; }
    }

}
