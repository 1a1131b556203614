using IPS7Lnk.Advanced;

using Codabix.S7DevicePlugin;

namespace Ui {
    // The configurator's names of the S7 plugin's setting enums (the view models cast between them): one file format for both.

    public enum ChannelType {
        Default = S7DeviceChannelChannelType.Default,
        OperationPanel = S7DeviceChannelChannelType.OperationPanel,
        ProgrammerDevice = S7DeviceChannelChannelType.ProgrammerDevice,
        Other = S7DeviceChannelChannelType.Other,
    }

    public enum DeviceType {
        Logo = S7DeviceChannelDeviceType.Logo,
        S7200 = S7DeviceChannelDeviceType.S7200,
        S7300 = S7DeviceChannelDeviceType.S7300,
        S7400 = S7DeviceChannelDeviceType.S7400,
        S71200 = S7DeviceChannelDeviceType.S71200,
        S71500 = S7DeviceChannelDeviceType.S71500,
    }

    public enum DateTimeInterpretation {
        Utc = S7DeviceChannelDateTimeInterpretation.Utc,
        Local = S7DeviceChannelDateTimeInterpretation.Local,
    }

    public enum VariableType {
        Bool = S7DeviceVariableType.Bool,
        Byte = S7DeviceVariableType.Byte,
        Char = S7DeviceVariableType.Char,
        Int = S7DeviceVariableType.Int,
        LInt = S7DeviceVariableType.LInt,
        Word = S7DeviceVariableType.Word,
        DInt = S7DeviceVariableType.DInt,
        DWord = S7DeviceVariableType.DWord,
        LWord = S7DeviceVariableType.LWord,
        Real = S7DeviceVariableType.Real,
        Double = S7DeviceVariableType.Double,
        LReal = S7DeviceVariableType.LReal,
        Date = S7DeviceVariableType.Date,
        Time = S7DeviceVariableType.Time,
        TimeOfDay = S7DeviceVariableType.TimeOfDay,
        S5Time = S7DeviceVariableType.S5Time,
        DateTime = S7DeviceVariableType.DateTime,
        DateTimeLong = S7DeviceVariableType.DateTimeLong,
        String = S7DeviceVariableType.String,
        S5String = S7DeviceVariableType.S5String,
        Object = S7DeviceVariableType.Object,
    }

    internal static class TypeExtensions {
        // strings have a length of their own and objects hold variables: neither is read as an array
        public static bool IsSupportedArrayType(this VariableType type) {
            return type is not (VariableType.String or VariableType.S5String or VariableType.Object);
        }

        public static DeviceType ToDeviceType(this SimaticDeviceType type) {
            return type switch {
                SimaticDeviceType.Logo => DeviceType.Logo,
                SimaticDeviceType.S7200 => DeviceType.S7200,
                SimaticDeviceType.S7400 => DeviceType.S7400,
                SimaticDeviceType.S71200 => DeviceType.S71200,
                SimaticDeviceType.S71500 => DeviceType.S71500,
                _ => DeviceType.S7300,
            };
        }

        public static VariableType ToVariableType(this PlcTypeCode typeCode) {
            return typeCode switch {
                PlcTypeCode.Boolean => VariableType.Bool,
                PlcTypeCode.Char => VariableType.Char,
                PlcTypeCode.Int16 => VariableType.Int,
                PlcTypeCode.UInt16 => VariableType.Word,
                PlcTypeCode.Int32 => VariableType.DInt,
                PlcTypeCode.UInt32 => VariableType.DWord,
                PlcTypeCode.Real => VariableType.Real,
                PlcTypeCode.Double => VariableType.LReal,
                PlcTypeCode.Date => VariableType.Date,
                PlcTypeCode.Time => VariableType.Time,
                PlcTypeCode.TimeOfDay => VariableType.TimeOfDay,
                PlcTypeCode.S5Time => VariableType.S5Time,
                PlcTypeCode.DateTime => VariableType.DateTime,
                PlcTypeCode.String => VariableType.String,
                PlcTypeCode.Object => VariableType.Object,
                _ => VariableType.Byte,
            };
        }
    }
}
