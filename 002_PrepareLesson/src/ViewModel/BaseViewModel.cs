using System.ComponentModel;

namespace PrepareLesson.ViewModel
{
    /// <summary>
    /// 视图模型基类：属性变化通知
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
