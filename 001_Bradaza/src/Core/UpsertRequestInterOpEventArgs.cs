/*
 * Holds the primitives to upsert and a callback that receives these arguments; it carries data
 * only and has no methods.
 */
using System;
using System.Collections.Generic;
using Bradaza.Core;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;
using Bradaza.Asset;

namespace Bradaza.Core
{
    internal class UpsertRequestInterOpEventArgs : InterOpEventArgs
    {

        public List<IPrimitive> UpsertPrimitives;
        public Action<UpsertRequestInterOpEventArgs> CallBack;

    }
}
