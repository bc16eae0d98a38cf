// The framework's callback for a finished XML load: the target node and the loaded text.
public delegate void OnXMLLoadComplete(TorroNor.Neuron parameter, string xml);
