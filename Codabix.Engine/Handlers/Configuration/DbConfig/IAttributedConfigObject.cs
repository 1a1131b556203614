/*
 * Contract for configuration objects that name the fields to skip on update and that validate
 * themselves.
 */
using System.Collections.Generic;

namespace Codabix.Handlers.Configuration.DbConfig
{
  interface IAttributedConfigObject
  {
    IList<string> GetFieldsToIgnoreUpdate();

    void Validate();
  }
}
