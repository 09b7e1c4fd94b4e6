// Stand-in for the native save-file picker: the browser downloads what was written.
export async function download(name, content) {
    const blob = new Blob([await content.arrayBuffer()]);
    const address = URL.createObjectURL(blob);
    const link = document.createElement("a");
    link.href = address;
    link.download = name;
    link.click();
    URL.revokeObjectURL(address);
}
