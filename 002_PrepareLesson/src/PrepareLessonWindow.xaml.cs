using System.Windows;

namespace PrepareLesson
{
    /// <summary>
    /// PrepareLessonWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrepareLessonWindow : Window
    {
        public PrepareLessonWindow()
        {
            InitializeComponent();
        }
    }
}
