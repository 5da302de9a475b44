using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DravoLio
{
    /// <summary>
    /// Базовый класс вьюмоделей с уведомлением об изменении свойств
    /// </summary>
    public abstract class EdBaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string callerMemberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerMemberName));
        }

        /// <summary>
        /// Записывает значение в поле и, если оно изменилось, уведомляет об изменении свойства
        /// </summary>
        protected void SetPropertyCustom<T>(ref T field, T value, [CallerMemberName] string callerMemberName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(callerMemberName);
        }
    }
}
