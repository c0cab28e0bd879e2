/*
 * Points CommonServiceLocator at MvvmLight's SimpleIoc container and registers WebLoginViewModel
 * there. Each read of the WebLoginViewModel property then resolves the same container-held
 * instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace PrepareLesson.ViewModel
{
    public class ViewModelLocator
    {

        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<WebLoginViewModel>();
        }

        public WebLoginViewModel WebLoginViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WebLoginViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
