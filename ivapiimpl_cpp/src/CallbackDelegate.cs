/*
 * Declares the callback signature that receives two pointer-sized message parameters.
 */
using System;

internal delegate void CallbackDelegate(IntPtr wp, IntPtr lp);
