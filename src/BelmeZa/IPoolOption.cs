/*
 * Declares a pool option contract that reports its implementation Type.
 */
using System;

namespace BelmeZa {

    public interface IPoolOption {

        Type GetImplementationType();
    }
}
