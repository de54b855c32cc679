// Splits a source encoding such as "GRANITE-1234-30" into material, lot and thickness.
var parts = sourceEncoding.split("-");
var properties = { Material: parts[0], Lot: parts[1], Thickness: Number(parts[2]) };
