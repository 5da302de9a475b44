/*
 * Keeps per-document operation locks as Checkin rows keyed by operation type, target type and
 * target id, each tagged with the user who holds it. A caller checks with CheckCheckIn, takes the
 * lock with AddCheckin and releases it with RemoveCheckin, while RemoveCurrentUserCheckins drops
 * every row of the current user. Each method opens its own context and saves at once, so the check
 * and the add are separate calls on separate contexts.
 */
using System;
using System.Data.Entity;
using System.Linq;

using GarbeVio;

using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
    public static class Checkin_Repository
    {
        public static void AddTestCheckin()
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                // Writes a fixed row: user 1 holding an OKUD_Personal lock on User target 1.
                var o = new Checkin()
                {
                    OperationDate = DateTime.Now,
                    OperationType = CheckinOperationType.OKUD_Personal,
                    TargetType = CheckinTargetType.User,
                    TargetTypeID = 1,
                    UserId = 1,
                };

                db.Checkins.Add(o);

                db.SaveChanges();
            }
        }
        /// <summary>
        /// Добавление checkin. Выполняется в отдельной транзакции.
        /// </summary>
        public static void AddCheckin(CheckinOperationType operationType, CheckinTargetType targetType, int targetTypeId)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                var o = new Checkin()
                {
                    OperationDate = DateTime.Now,
                    OperationType = operationType,
                    TargetType = targetType,
                    TargetTypeID = targetTypeId,
                    UserId = Parameters.SharedSettings.Current.UserId,
                };

                db.Checkins.Add(o);

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Проверка наличия checkin'а. НЕ ВЫПОЛНЯЕТСЯ В ОТДЕЛЬНОЙ ТРАНЗАКЦИИ. Если необходимо выполнить транзакцию - обернуть метод в TransactionScope!!
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        /// <param name="targetType">Тип документа, с которым производят операцию.</param>
        /// <param name="targetTypeId">ID документа.</param>
        /// <param name="errorText">Текст ошибки.</param>
        public static bool CheckCheckIn(CheckinOperationType operationType, CheckinTargetType targetType, int targetTypeId,
          out string errorText)
        {
            errorText = string.Empty;
            using (MelviliaDatabaseContext dataContext = new MelviliaDatabaseContext())
            {
                dataContext.Faster();
                // Any matching row blocks, including one held by the current user, because the
                // query does not filter by UserId.
                var item = dataContext.Checkins
                  .Where(x => x.TargetTypeID == targetTypeId && x.OperationType == operationType && x.TargetType == targetType)
                  .FirstOrDefault();

                if (item != null)
                {
                  // The login comes from the user activity records; when none is found, the
                  // message falls back to the numeric user id, so user 12 without a record gets
                  // the Id form of the text.
                  string userLogin = dataContext.Melvilia_User_Activities.FirstOrDefault(x => x.UserId == item.UserId)?.UserLogin;

                  errorText = string.IsNullOrEmpty(userLogin) ? $"Другой пользователь (Id: {item.UserId}) уже выполняет данную операцию." :
                    $"Пользователь {userLogin} уже выполняет данную операцию.";

                  return false;
                }
            }
            // True with an empty errorText means no lock exists for this key.
            return true;
        }

        /// <summary>
        /// Удаление checkin. Выполняется в отдельной транзакции.
        /// </summary>
        public static void RemoveCheckin(CheckinOperationType operationType, CheckinTargetType targetType, int targetTypeId)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                // Only the first matching row is removed, whoever owns it; further rows with the
                // same key stay in place.
                var checkin = db.Checkins
                  .Where(x => x.TargetTypeID == targetTypeId && x.OperationType == operationType && x.TargetType == targetType)
                  .FirstOrDefault();

                // A missing row is not an error; nothing is saved in that case.
                if (checkin != null)
                {
                    db.Checkins.Remove(checkin);

                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Удаление всех чекинов с id текущего пользователя во всех таблицах чекинов.
        /// </summary>
        public static void RemoveCurrentUserCheckins()
        {
            try
            {
                using (var db = new MelviliaDatabaseContext())
                {
                    // Matches this user's rows across all operation and target types.
                    var checkins = db.Checkins.Where(x => x.UserId == Parameters.SharedSettings.Current.UserId);
                    db.Checkins.RemoveRange(checkins);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the root message and not rethrown, so callers never get
                // an exception from this method.
                Loggers.LoggerBase<Loggers.TraceLogger>.Instance.Write($"Ошибка при удалении чекинов текущего пользователя ({Parameters.SharedSettings.Current.UserId}): {ex.GetRootMessage()}",
                nameof(RemoveCurrentUserCheckins));
            }
        }
    }
}
