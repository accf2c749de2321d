using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Writes one integer vector as a flat array of three integers in x, y, z order.
/// </summary>
public class Vector3IntJsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		Vector3Int v = ( Vector3Int )value;
		writer.WriteStartArray();
		writer.WriteValue( v.x );
		writer.WriteValue( v.y );
		writer.WriteValue( v.z );
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		reader.Read();
		int x = Convert.ToInt32( reader.Value );
		reader.Read();
		int y = Convert.ToInt32( reader.Value );
		reader.Read();
		int z = Convert.ToInt32( reader.Value );
		// Leaves the reader on the end array token.
		reader.Read();
		return new Vector3Int( x, y, z );
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( Vector3Int ));
	}
}
