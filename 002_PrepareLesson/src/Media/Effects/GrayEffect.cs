/*
 * Applies a WPF pixel shader to its Input brush, which is bound to sampler register 0. The shader
 * is loaded once from an application resource and shared by every instance, and the constructor
 * assigns it and pushes the current Input value.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PrepareLesson.Media.Effects
{
    public class GrayEffect : ShaderEffect
    {
        public GrayEffect()
        {
            PixelShader = _shader;

            UpdateShaderValue(InputProperty);
        }
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayEffect), 0);

        private static PixelShader _shader = new PixelShader() { UriSource = new Uri("pack://application:,,,/resources/effects/gray.ps") };
    }
}
