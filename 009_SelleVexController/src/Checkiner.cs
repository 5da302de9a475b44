/*
 * Holds an operation lock on one target record for as long as the object lives, typically a using
 * block. The constructor asks Checkin_Repository whether the lock may be taken and records it, and
 * Dispose removes the same triple again.
 */
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using System;

namespace SelleVex.Controller
{
    /// <summary>
    /// Блокировка записи на время операции: ставится при создании (если запись не заблокирована другим), снимается в Dispose
    /// </summary>
    public sealed class Checkiner : IDisposable
    {
        private readonly CheckinOperationType _operationType;
        private readonly CheckinTargetType _targetType;
        private readonly int _targetTypeId;

        public Checkiner(CheckinOperationType operationType, CheckinTargetType targetType, int targetTypeId)
        {
            // When the repository refuses, the exception carries its error text and no lock is
            // added, so there is nothing for Dispose to remove.
            if (!Checkin_Repository.CheckCheckIn(operationType, targetType, targetTypeId, out string errorText))
                throw new Exception(errorText);

            // These three values are kept so that Dispose removes exactly the record added below.
            _operationType = operationType;
            _targetType = targetType;
            _targetTypeId = targetTypeId;
            Checkin_Repository.AddCheckin(operationType, targetType, targetTypeId);
        }

        public void Dispose()
        {
            Checkin_Repository.RemoveCheckin(_operationType, _targetType, _targetTypeId);
        }
    }
}
