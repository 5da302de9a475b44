/*
 * Stores a file in the database as a chain of fixed-size blocks and writes such a chain back to
 * disk. SaveFileInDb reads the file in chunks of the configured block length and saves each chunk
 * as an In_File_Data row numbered from 1. Every row points at the first row's Id through
 * FirstBlockId, and the block count is recorded on the In_File. ReadFromDbAsync takes that first
 * Id, gathers the chain ordered by BlockNum and appends the bytes to a new file, whose path it
 * returns.
 */
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SelleVex.MelviliaDatabase
{
    public static class Bigger
    {
        public static void SaveFileInDb(MelviliaDatabaseContext db, In_File inFile, string pathToFile, bool isPdfA = false)
        {
            In_File_Data data = null;
            int blocksCount = 0;
            using (FileStream stream = new FileStream(pathToFile, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                data = db.CreateInContext<In_File_Data>();
                int fileBlockLen = SharedSettings.Current.GetFileBlockLen();
                byte[] tmpData = new byte[fileBlockLen];
                int rr;
                // Example: with a block length of 1000 and a 2500-byte file, the loop runs three
                // times and reads 1000, 1000 and 500 bytes. Only the last block is trimmed with
                // Take, BlockNum runs from 1 to 3, and the count stored afterwards is 3. For an
                // empty file the loop never runs, no block is linked to inFile and the count
                // becomes 0.
                while ((rr = reader.Read(tmpData, 0, fileBlockLen)) > 0)
                {
                    blocksCount++;
                    ReceiverLogger.Instance.Write($"{(isPdfA ? "SavePDFAFileInDbAsync" : "SaveFileInDbAsync")}: Обработано байт: {rr}...", "SaveFileInDb");
                    if (blocksCount == 1)
                    {
                        data.Data = rr == fileBlockLen ? tmpData : tmpData.Take(rr).ToArray();
                        data.BlockNum = blocksCount;
                        if (isPdfA)
                        {
                            inFile.FileDataPdfA = data;
                            // The row is saved once so that its Id is known. The second save
                            // stores FirstBlockId equal to the row's own Id, which is how
                            // ReadFromDbAsync's query also matches the first block.
                            db.SaveChanges();
                            data.FirstBlockId = data.Id;
                            db.SaveChanges();
                        }
                        else
                        {
                            inFile.FileData = data;
                            db.SaveChanges();
                            data.FirstBlockId = data.Id;
                            db.SaveChanges();
                        }
                    }
                    else
                    {
                        In_File_Data dataN = db.CreateInContext<In_File_Data>();
                        dataN.Data = rr == fileBlockLen ? tmpData : tmpData.Take(rr).ToArray();
                        dataN.BlockNum = blocksCount;
                        // Later blocks point at the first block's Id, not at the previous block,
                        // so their order comes only from BlockNum.
                        dataN.FirstBlockId = data.Id;
                        db.SaveChanges();
                    }
                }
                tmpData = null;
                rr = 0;
            }
            if (isPdfA)
                inFile.BlocksCountPdfA = blocksCount;
            else
                inFile.BlocksCount = blocksCount;
            db.SaveChanges();
        }

        /// <summary>
        /// Загрузка из БД
        /// </summary>
        /// <param name="mainFID">ID первого блока файла</param>
        /// <returns>Путь к загруженному файлу</returns>
        public static async Task<string> ReadFromDbAsync(int mainFID, string safeFileName, string unloadFolder = "")
        {

            var tempDir = string.IsNullOrWhiteSpace(unloadFolder) ? Path.Combine(SharedSettings.FolderTemp, Guid.NewGuid().ToString()) : unloadFolder;
            Directory.CreateDirectory(tempDir);
            var fileName = Path.Combine(tempDir, safeFileName);
            if (File.Exists(fileName))
            {
                // Clearing the attributes lets a read-only leftover be deleted. The deletion is
                // needed because the file is opened in Append mode below and would otherwise grow
                // onto old content.
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext(null))
            {

                // Only the keys are loaded here. Each block's bytes are fetched one at a time in
                // the loop below and written straight to the stream.
                var fids = await (from e in ctx.In_Files_Data
                            where e.Id == mainFID || e.FirstBlockId == mainFID
                            orderby e.BlockNum
                            select new
                            {
                                e.Id,
                                e.FirstBlockId,
                                e.BlockNum
                            }).ToArrayAsync();
                using (var f = new FileStream(fileName, FileMode.Append))
                {
                    foreach (var fid in fids)
                    {
                        var b = (from x in ctx.In_Files_Data
                                 where x.Id == fid.Id
                                 select x.Data).FirstOrDefault();
                        f.Write(b, 0, b.Length);
                        b = null;
                    }
                }
            }
            return fileName;
        }
    }
}
