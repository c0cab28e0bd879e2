/*
 * Applies a WPF pixel shader, loaded from an application resource, to its Input brush and feeds
 * the shader a Brightness value. The constructor assigns the shared shader and pushes the current
 * Input and Brightness values so the shader starts with the sampler and the default brightness of
 * 0.0. Instances share one PixelShader.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PrepareLesson.Media.Effects
{
    public class BrightEffect : ShaderEffect
    {
        public BrightEffect()
        {
            PixelShader = _shader;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(BrightnessProperty);
        }
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BrightEffect), 0);

        private static PixelShader _shader = new PixelShader() { UriSource = new Uri("pack://application:,,,/resources/effects/bright.ps") };

        public double Brightness
        {
            get { return (double)GetValue(BrightnessProperty); }
            set { SetValue(BrightnessProperty, value); }
        }

        /// <summary>
        /// Each Brightness change is copied into shader constant register 0 through the callback.
        /// </summary>
        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register("Brightness", typeof(double), typeof(BrightEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));
    }
}
