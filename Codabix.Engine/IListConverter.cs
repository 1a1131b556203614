/*
 * A string-list getter plus an overload pair: one takes an object list and returns an object, the
 * other takes an object and returns a list.
 */
using System.Collections.Generic;

internal interface IListConverter
{
    List<string> forwardengineclientscriptfunctioncallarguments();

    object forwardengineclientscriptfunction(List<object> parameters);

    List<object> forwardengineclientscriptfunction(object value);
}
