// Rejects slabs thinner than 20 mm and encodings without a lot.
if (!properties["Lot"]) { validationErrors["Lot"] = "missing lot"; invalid = true; }
if (properties["Thickness"] < 20) { validationErrors["Thickness"] = "thinner than 20 mm"; invalid = true; }
