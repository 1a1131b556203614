using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Codabix.EntityModel;
using Codabix.NodeConfiguration;
