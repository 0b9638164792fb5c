/*
 * Caches shaders by the pair of file paths joined into one string, so meshes asking for the same
 * pair share one instance. Clear and DestroyShader dispose the cached shaders.
 */
using System.Collections.Generic;

namespace LorvaRia
{
	public static class ShaderFactory
	{
		private static Dictionary<string, Shader> loadedShaders	= new Dictionary<string, Shader>();
		
		public static Shader GetShader( string VertexShaderFile, string FragmentShaderFile )
		{
			string key = VertexShaderFile + FragmentShaderFile;
			
			if( loadedShaders.ContainsKey(key) )
				return loadedShaders[key];
			else
			{
				// The Shader constructor loads and compiles the files; if it throws, nothing is
				// added to the cache.
				Shader newShader = new Shader(VertexShaderFile, FragmentShaderFile);
				loadedShaders.Add(key, newShader);
				return newShader;
			}
		}
		
		public static void Clear()
		{
			// Shaders are disposed even while meshes still hold references to them.
			foreach ( Shader shaderToDispose in loadedShaders.Values )
			    shaderToDispose.Dispose();
			
			loadedShaders.Clear();
		}
		
		public static void DestroyShader( string VertexShaderFile, string FragmentShaderFile )
		{
			string key = VertexShaderFile + FragmentShaderFile;
			
			// An unknown pair is ignored.
			if( loadedShaders.ContainsKey(key) )
			{
				Shader shaderToDelete = loadedShaders[key];
				shaderToDelete.Dispose();
				loadedShaders.Remove(key);
			}
		}
	}
}
