/*
 * Declares delegate types shared by the view models, including variants with out parameters, which
 * the built-in Func and Action types cannot express.
 */
using System;
using System.Windows;
using Common.com;

namespace Cloud.ViewModes
{
    public delegate void Asynandler<T, T1>(T sender, T1 output);

    public delegate void ParsedMusicHander(object sender, Cloud.ShowModels.KaraokImportMedia e);

    public delegate void ParsedActorHander(object sender, Cloud.ShowModels.KaraokActor e);

    /// <summary>
    /// The MyFunc overloads return results through out parameters.
    /// </summary>
    public delegate void MyFunc<T1>(out T1 t);

    public delegate void MyFunc<T, T1>(T t, out T1 t1);

    public delegate TResult MyFunc<T, T1, TResult>(T t, out T1 t1);
}
