using System;

[System.Reflection.Preserve]
internal delegate Exception ExceptionFactory(ObservableGroup group, LicenseContext context);
