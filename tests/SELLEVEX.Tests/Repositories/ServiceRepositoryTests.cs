/*
 * Covers the service tables: admin notice mail, operation locks, user activity, and the right to
 * receive packages. Notice tests show that a notice is found again once inserted. It counts as
 * first of the day only after its End_Date is moved back, and UpdateEndDate resets that. Lock
 * tests add and remove a lock by operation and target. Activity tests age a row by two minutes to
 * make the user offline and removable. The stream-owner test takes the right, marks itself actual,
 * sees the change through a static event and releases it, restoring UserId afterwards.
 */
using System;
using System.Linq;
using SELLEVEX.Tests.Database;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using Xunit;

namespace SELLEVEX.Tests.Repositories
{
    /// <summary>
    /// Служебные таблицы: письма администратору без повторов, блокировки операций, активность пользователей
    /// </summary>
    [Collection("SharedSettings")]
    public class ServiceRepositoryTests
    {
        /// <summary>
        /// Loads every Notice_Mail row and applies the predicate in memory. Single throws unless
        /// exactly one row matches, then End_Date is moved by the given number of days from today.
        /// </summary>
        private static void ShiftEndDate(Func<Notice_Mail, bool> which, int days)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                db.Notice_Mail.ToList().Single(which).End_Date = DateTime.Today.AddDays(days);
                db.SaveChanges();
            }
        }

        [Fact]
        public void AdminMail_SameNotice_SentOncePerDay()
        {
            TestDatabase.Prepare();
            var guid = Guid.NewGuid().ToString();
            // The incoming notice is keyed by a GUID. The outgoing one has an empty GUID and a
            // registration number of "out-" plus that GUID.
            var incoming = new NoticeInfo(ErrorCode.EXCEPTION_WHILE_REGISTRATION, guid, "12/3", DateTime.Today, PacketKind.Inc);
            var outgoing = new NoticeInfo(ErrorCode.SEND_PACKET, "", "out-" + guid, DateTime.Today, PacketKind.Out);

            Assert.False(Notice_Mail_Repository.IsExists(incoming, out _));
            Notice_Mail_Repository.Insert(incoming);
            Notice_Mail_Repository.Insert(outgoing);
            // A notice just inserted exists but is not the first today.
            Assert.True(Notice_Mail_Repository.IsExists(incoming, out bool firstToday));
            Assert.False(firstToday);
            // The same registration number with another error code counts as a different notice.
            Assert.False(Notice_Mail_Repository.IsExists(new NoticeInfo(ErrorCode.SEND_FILE, "", "out-" + guid, DateTime.Today, PacketKind.Out), out _));

            // The row is found by the upper-cased GUID, which is how the stored GUID is expected
            // to read.
            ShiftEndDate(x => x.Message_Guid == guid.ToUpper(), -1);
            ShiftEndDate(x => x.Reg_Number == "out-" + guid, -1);
            // With End_Date moved to yesterday, the notice is still found but now counts as first
            // today. UpdateEndDate then resets that for both notices.
            Assert.True(Notice_Mail_Repository.IsExists(incoming, out firstToday));
            Assert.True(firstToday);
            Notice_Mail_Repository.UpdateEndDate(incoming);
            Notice_Mail_Repository.UpdateEndDate(outgoing);
            Notice_Mail_Repository.IsExists(incoming, out firstToday);
            Assert.False(firstToday);
            Notice_Mail_Repository.IsExists(outgoing, out firstToday);
            Assert.False(firstToday);
        }

        [Fact]
        public void OperationLock_HeldByAnotherUser_RefusedUntilRemoved()
        {
            TestDatabase.Prepare();
            // A random id in 100000–899999 keeps the lock apart from other rows.
            int id = new Random().Next(100000, 900000);
            Assert.True(Checkin_Repository.CheckCheckIn(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id, out string text));
            Checkin_Repository.AddCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);

            // The lock was added by this same user, yet the check refuses. The returned text
            // includes the holder's UserId.
            Assert.False(Checkin_Repository.CheckCheckIn(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id, out text));
            Assert.Contains($"(Id: {SharedSettings.Current.UserId})", text);
            // A different operation on the same id is not blocked, so a lock is keyed by both
            // operation and target.
            Assert.True(Checkin_Repository.CheckCheckIn(CheckinOperationType.отправка_документа, CheckinTargetType.ID_записи_в_БД_ИПО, id, out _));

            Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);
            Assert.True(Checkin_Repository.CheckCheckIn(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id, out _));
        }

        [Fact]
        public void UserActivity_OnlineWhileFresh_DeadUsersRemoved()
        {
            string conStr = TestDatabase.Prepare();
            int user = new Random().Next(100000, 900000);
            // UpdateActivity records the user, and IsUserOnline reports it with this machine's
            // name as host.
            Melvilia_User_Activity_Repository.UpdateActivity(user);
            Assert.True(Melvilia_User_Activity_Repository.IsUserOnline(conStr, user, out string host));
            Assert.Equal(Environment.MachineName, host);

            using (var db = new MelviliaDatabaseContext())
            {
                // Moving LastActivity two minutes back is enough to make the user offline and lets
                // KillDeadUsers delete the row.
                db.Melvilia_User_Activities.Single(x => x.UserId == user).LastActivity = DateTime.Now.AddMinutes(-2);
                db.SaveChanges();
            }
            Assert.False(Melvilia_User_Activity_Repository.IsUserOnline(conStr, user, out _));
            using (var db = new MelviliaDatabaseContext())
                Melvilia_User_Activity_Repository.KillDeadUsers(db);
            using (var db = new MelviliaDatabaseContext())
                Assert.False(db.Melvilia_User_Activities.Any(x => x.UserId == user));
        }

        /// <summary>
        /// Право на получение пакетов: запуск без [КЛ] берёт его себе (TakeNext), поток получения отмечается владельцем,
        /// главное окно узнаёт об этом из события, при остановке право снимается
        /// </summary>
        [Fact]
        public void StreamOwner_NextUserMarkedActual_NotifiedAndReleased()
        {
            string conStr = TestDatabase.Prepare();
            // UserId is saved here and restored in finally, because the test replaces it on the
            // shared settings.
            int was = SharedSettings.Current.UserId;
            LoaderItem last = null;
            // The handler keeps the last LoaderItem raised, so the test can check the state after
            // each step.
            EventHandler<LoaderItem> onOwner = (s, e) => last = e;
            SharedVariables.OnStreamOwnerChanged += onOwner;
            try
            {
                SharedSettings.Current.UserId = new Random().Next(100000, 900000);
                Melvilia_User_Activity_Repository.UpdateActivity(SharedSettings.Current.UserId);
                // A next-owner row is added only if none exists, and TakeNext then claims it for
                // the current user.
                StreamOwnerRepo.AddNextOwnerIfEmpty(conStr);
                StreamOwnerRepo.TakeNext();

                Assert.True(StreamOwnerRepo.IsMeNextOwner());
                Assert.True(StreamOwnerRepo.MarkMeAsActual());
                StreamOwnerRepo.NotifyActualSafe();
                // NotifyActualSafe raises the event with State true and the current UserId.
                Assert.True(last.State);
                Assert.Equal(SharedSettings.Current.UserId, last.UserId);

                // Deleting the actual owner raises State false and leaves the ActualStreamOwners
                // table empty.
                StreamOwnerRepo.DeleteMyActualStreamOwnerSafe();
                Assert.False(last.State);
                using (var db = new MelviliaDatabaseContext())
                    Assert.False(db.ActualStreamOwners.Any());
            }
            finally
            {
                // The event is static, so the handler is removed here to keep it from firing in
                // later tests.
                SharedVariables.OnStreamOwnerChanged -= onOwner;
                SharedSettings.Current.UserId = was;
            }
        }
    }
}
