// One short example of the uniSWF internals library: the power-of-two rules, the pro check and the
// render-to-texture call.
using System;
using pumpkin.uniSWFInternal;
using pumpkin.uniSWFInternal.pro;
using pumpkin.uniSWFInternal.utils;
using UnityEngine;

foreach (int x in new[] { 0, 1, 64, 100, 1000 })
    Console.WriteLine($"UpToPower2({x}) = {TextureMathUtils.UpToPower2(x)}, DownToPower2({x}) = {TextureMathUtils.DownToPower2(x)}");
Console.WriteLine($"isPro() = {UniSWFLicense.isPro()}" + (UniSWFLicense.isPro() ? "" : $" ({UniSWFLicense.PRO_WARNING_STR})"));
Texture2D texture = RTTDisplayObjectRenderer.drawCameraToBitmap(new Rect(0, 0, 64, 64), null, null);
Console.WriteLine($"drawCameraToBitmap(...) = {(texture == null ? "null (no renderer)" : texture.name)}");
