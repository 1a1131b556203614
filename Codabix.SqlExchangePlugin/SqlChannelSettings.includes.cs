using System.ComponentModel.DataAnnotations;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
