/*
 * Exposes a WPF pixel-shader effect whose input brush is sampled through sampler register 0 and
 * whose factor, limited to 0 through 1, is passed to shader constant register 0. All instances
 * share one statically loaded shader.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace BackupDialogs
{
    internal sealed class DesaturationEffect : ShaderEffect
    {
        /// <summary>
        /// The default is 0, and the callback copies each change into shader constant register 0.
        /// </summary>
        public static readonly DependencyProperty DesaturationFactorProperty = DependencyProperty.Register(StringTable.aap(-1196278441), typeof(double), typeof(DesaturationEffect), new UIPropertyMetadata(0d, PixelShaderConstantCallback(0), CoerceDesaturationFactor));

        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty(StringTable.aap(-1196278402), typeof(DesaturationEffect), 0);

        private static readonly PixelShader Shader = new PixelShader() { UriSource = new System.Uri(StringTable.aap(-1196278518)) };

        public DesaturationEffect()
        {
            this.PixelShader = Shader;
            // Pushes the current values to the shader at construction, before any property
            // changes.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(DesaturationFactorProperty);
        }

        public double DesaturationFactor
        {
            get
            {
                return (double)GetValue(DesaturationFactorProperty);
            }
            set
            {
                SetValue(DesaturationFactorProperty, value);
            }
        }

        public Brush GetInput()
        {
            return (Brush)GetValue(InputProperty);
        }

        public void SetInput(Brush b)
        {
            SetValue(InputProperty, b);
        }

        private static object CoerceDesaturationFactor(DependencyObject b, object c)
        {
            var effect = (DesaturationEffect)b;
            var value = (double)c;

            // Values outside 0 through 1 are rejected rather than clamped: if the current value is
            // 0.5, setting 1.4 keeps 0.5.
            if (value < 0 || value > 1) return effect.DesaturationFactor;

            return value;
        }
    }
}
