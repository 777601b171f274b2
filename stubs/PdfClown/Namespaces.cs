// Stand-in for the PDF Clown library: namespaces that Program.cs imports but takes nothing from.
namespace org.pdfclown.documents.contents.colorSpaces { }
namespace org.pdfclown.documents.contents.layers { }
namespace org.pdfclown.documents.contents.tokens { }
namespace org.pdfclown.tokens { }
namespace org.pdfclown.util { }
namespace org.pdfclown.util.parsers { }
namespace org.pdfclown.util.math.geom { }
namespace org.pdfclown.documents.interaction.navigation.document { }
namespace org.pdfclown.documents.interaction.actions { }
namespace org.pdfclown.bytes { }
namespace org.pdfclown.documents.interaction.viewer { }
namespace org.pdfclown.documents.multimedia { }
