/*
 * Declares an asynchronous contract with two operations: one saves a record from many text fields
 * and returns an integer, and the other adds a cover document and returns no value.
 */
using System;
using System.Threading.Tasks;

namespace SylaVia
{
    public interface IStoredProcedures
    {
        /// <summary>
        /// Of the record fields, only aSex is nullable.
        /// </summary>
        Task<int> SaveCitizenWebAsync(
            string aOper,
            int aIsn,
            string aSurname,
            string aZipCode,
            string aCity,
            string aAddress,
            string aDue_region,
            string aIsn_Addr_Category,
            string aCitstatusCl_Due,
            string aEmail,
            string aPhone,
            string aNote,
            string aInn,
            string aSnils,
            int? aSex,
            string aSeries,
            string aNPasport,
            string aGiven
        );

        /// <summary>
        /// outDate is the only nullable parameter here.
        /// </summary>
        Task AddCoverDocAsync(int rcIsn, string orgDue, string outNum, DateTime? outDate, int contactIsn, string sign, string annotat, string note);
    }
}
