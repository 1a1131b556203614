using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;

using Lorvirix;
using Lorvirix.ComponentModel;

using Codabix.S7DevicePlugin;
using System.ComponentModel.DataAnnotations;

namespace Ui {
    /// https://docs.microsoft.com/en-us/archive/msdn-magazine/2008/october/net-gui-development-graphics-effects-in-wpf
    public sealed class DesaturationEffect: ShaderEffect {
        // Declare the pixel shader file.
        private static PixelShader pixelShader = new PixelShader {
            UriSource = new Uri(@"a.cso;component/40TiUj99.cso", UriKind.Relative),
        };

        // Create a dependency property for the Desaturation property.
        public static readonly DependencyProperty DesaturationFactorProperty = DependencyProperty.Register("DesaturationFactor", typeof(double),
            typeof(DesaturationEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0), CoerceDesaturation));

        // Create another dependency property, but this time for the input.
        public static readonly DependencyProperty InputTextureProperty = RegisterPixelShaderSamplerProperty("Input",
            typeof(DesaturationEffect), 0);

        public DesaturationEffect() {
            // Standard set-up code: set the pixel shader and call 
            // UpdateShaderValue for each dependency property.
            PixelShader = pixelShader;
            // Both properties are pushed to the shader once here, because the change callback only
            // fires on later changes, so the defaults would otherwise never reach it.
            UpdateShaderValue(InputTextureProperty);
            UpdateShaderValue(DesaturationFactorProperty);
        }

        // Public accessor method for DesaturationFactorProperty
        // dependency property.
        public double DesaturationFactor {
            get => (double)GetValue(DesaturationFactorProperty);
            set => SetValue(DesaturationFactorProperty, value);
        }

        // Public accessor methods for InputTextureProperty dependency property.
        public Brush GetInputBrush() {
            return (Brush)GetValue(InputTextureProperty);
        }

        public void SetInputBrush(Brush value) {
            SetValue(InputTextureProperty, value);
        }

        // Callback for coercing the value of the Desaturation property into the 
        // valid (0.0-1.0) range.
        private static object CoerceDesaturation(DependencyObject d, object value) {
            // The callback is registered only on DesaturationEffect, so this cast holds.
            var filterEffect = (DesaturationEffect)d;
            var newDesaturation = (double)value;
            // A value outside 0.0 to 1.0 is rejected by keeping the current one. With a factor of
            // 0.3, setting 1.5 leaves 0.3.
            if (newDesaturation < 0.0 || newDesaturation > 1.0) {
                return filterEffect.DesaturationFactor;
            }

            return newDesaturation;
        }
    }
}
