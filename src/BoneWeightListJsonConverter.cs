/*
 * Converts a List of BoneWeight to and from one flat JSON array with Json.NET, four values per
 * entry: first bone index, second bone index, first weight, second weight. WriteJson and ReadJson
 * must keep that order in step.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using UnityEngine;

public class BoneWeightListJsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		List <BoneWeight> boneWeights = ( List <BoneWeight> )value;
		writer.WriteStartArray();
		for( int i = 0; i < boneWeights.Count; i++ ) {
			BoneWeight b = boneWeights[i];
			writer.WriteValue( b.boneIndex0 );
			writer.WriteValue( b.boneIndex1 );
			writer.WriteValue( b.weight0 );
			writer.WriteValue( b.weight1 );
		}
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		List <BoneWeight> boneWeights = new List <BoneWeight> ();
		// Moves from the opening bracket to the first value; for [3, 7, 0.75, 0.25] one BoneWeight
		// is built, and for [] the loop never runs.
		reader.Read();
		while( reader.TokenType != JsonToken.EndArray ) {
			int boneIndex0 = Convert.ToInt32( reader.Value );
			reader.Read();
			int boneIndex1 = Convert.ToInt32( reader.Value );
			reader.Read();
			float weight0 = Convert.ToSingle( reader.Value );
			reader.Read();
			float weight1 = Convert.ToSingle( reader.Value );
			reader.Read();
			BoneWeight b = new BoneWeight();
			b.boneIndex0 = boneIndex0;
			b.boneIndex1 = boneIndex1;
			b.weight0 = weight0;
			b.weight1 = weight1;
			boneWeights.Add( b );
		}
		return boneWeights;
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( List <BoneWeight> ));
	}
}
