// Stand-in for the native save-file picker: the browser downloads what was written, in two steps
// so that a save stopped while the browser still receives it downloads nothing.
export async function receive(content) {
    return URL.createObjectURL(new Blob([await content.arrayBuffer()]));
}

export function download(name, address) {
    const link = document.createElement("a");
    link.href = address;
    link.download = name;
    link.click();
    URL.revokeObjectURL(address);
}
