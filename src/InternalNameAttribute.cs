/*
 * Attaches a fixed string name, read back through Name, to whatever it decorates.
 */
using System;

namespace Launcher {
    sealed class InternalNameAttribute : Attribute {
        public InternalNameAttribute(string name) {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
