/*
 * Stand-in for the canvas library's OpenGLCanvasBase namespace: no OpenGL here. Textures, shaders
 * and buffers keep the data handed to them and compile or upload nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace OpenGLCanvasBase
{
    public enum GLPrimitiveType
    {
        Triangles
    }

    /// <summary>
    /// Handles that share one count: Copy adds one, the first Dispose of each handle takes one, and
    /// the value is disposed when the count reaches zero.
    /// </summary>
    public sealed class CountedRef<T> : IDisposable where T : IDisposable
    {
        private readonly StrongBox<int> _count;
        private bool _disposed;

        public CountedRef(T value) : this(value, new StrongBox<int>(1)) { }

        private CountedRef(T value, StrongBox<int> count)
        {
            Value = value;
            _count = count;
        }

        public T Value { get; }

        public CountedRef<T> Copy()
        {
            _count.Value++;
            return new CountedRef<T>(Value, _count);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (--_count.Value == 0) Value.Dispose();
        }
    }

    public sealed class ManagedTexture : IDisposable
    {
        private static uint _lastIdentifier;

        public ManagedTexture(int width, int height)
        {
            Identifier = ++_lastIdentifier;
            Width = width;
            Height = height;
        }

        public uint Identifier { get; }

        public int Width { get; }

        public int Height { get; }

        public void Dispose()
        {
            // no GPU memory to release
        }
    }

    /// <summary>
    /// Keeps the sources and the last value of each uniform; compiles nothing.
    /// </summary>
    public sealed class ManagedShader : IDisposable
    {
        private readonly Dictionary<string, object> _uniforms = new Dictionary<string, object>();
        private string _vertexSource = string.Empty;

        public IReadOnlyDictionary<string, object> Uniforms => _uniforms;

        public bool RecompileShader(string vertexSource, string fragmentSource)
        {
            return RecompileShader(vertexSource, fragmentSource, null);
        }

        public bool RecompileShader(string vertexSource, string fragmentSource, string geometrySource)
        {
            _vertexSource = vertexSource ?? string.Empty;
            return !string.IsNullOrEmpty(vertexSource) && !string.IsNullOrEmpty(fragmentSource);
        }

        public void SetUniformBool(string name, bool value) => _uniforms[name] = value;

        public void SetUniformFloat(string name, float value) => _uniforms[name] = value;

        public void SetUniformInt(string name, int value) => _uniforms[name] = value;

        public void SetUniformVector4f(string name, float x, float y, float z, float w) => _uniforms[name] = new[] { x, y, z, w };

        public void SetUniformSampler1D(string name, uint textureId, int unit) => _uniforms[name] = textureId;

        public void SetUniformSampler2D(string name, uint textureId, int unit) => _uniforms[name] = textureId;

        public void ActivateShader() { }

        public void DeactivateShader() { }

        /// <summary>
        /// Index of the attribute among the vertex source's attribute declarations, -1 when absent.
        /// </summary>
        public int GetAttributeLocation(string name)
        {
            return Regex.Matches(_vertexSource, @"\battribute\s+\w+\s+(\w+)\s*;").Cast<Match>()
                .Select(match => match.Groups[1].Value).ToList().IndexOf(name);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// A float array: Reallocate sizes it and the loads copy into it at the given offset.
    /// </summary>
    public sealed class ManagedGenericArrayBuffer : IDisposable
    {
        public ManagedGenericArrayBuffer(bool dynamic) { }

        internal float[] Data { get; private set; } = new float[0];

        internal int VertexComponents { get; private set; } = 3;

        public bool Empty => Data.Length == 0;

        public void Reallocate(int size) => Data = new float[size];

        public void LoadVertices(float[] vertices, int components, int offset)
        {
            VertexComponents = components;
            Array.Copy(vertices, 0, Data, offset, vertices.Length);
        }

        public void LoadTextureCoords(float[] textureCoords, int offset) => Array.Copy(textureCoords, 0, Data, offset, textureCoords.Length);

        public void Activate() { }

        public void Deactivate() { }

        public void Dispose() { }
    }

    /// <summary>
    /// A uint array of vertex indices; Render draws nothing.
    /// </summary>
    public sealed class ManagedElementArrayBuffer : IDisposable
    {
        public ManagedElementArrayBuffer(bool dynamic) { }

        internal uint[] Indices { get; private set; } = new uint[0];

        public bool Empty => Indices.Length == 0;

        public void Reallocate(int size) => Indices = new uint[size];

        public void LoadIndices(uint[] indices) => Indices = (uint[])indices.Clone();

        public void Render(GLPrimitiveType primitiveType) { }

        public void Dispose() { }
    }
}
