using System;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal delegate nint HookProcedure(int code, nint wParam, nint lParam);
