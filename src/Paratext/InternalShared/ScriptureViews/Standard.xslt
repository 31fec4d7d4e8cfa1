<?xml version="1.0" encoding="utf-8"?>
<!--
	The Standard view: USX to HTML that the page shows and edits. Every marker's USFM goes into a comment "usfm:..."
	(escaped by XsltExtensions.EscapeComment) beside what the page shows for it, so that the reverse transform
	(Standard-Reverse.xslt) gives back the USFM from those comments and the text. Elements the page shows but that are
	no text of their own (verse and chapter numbers, callers, figures' pictures) have contenteditable="false".
	The other views import this one and change the variables below.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:ext="urn:extensions" xmlns:usfm="urn:usfmextensions" exclude-result-prefixes="ext usfm">
	<xsl:output method="xml" omit-xml-declaration="yes" indent="no" encoding="utf-8"/>

	<xsl:param name="scrTextName"/>
	<xsl:param name="book"/>
	<xsl:param name="footnoteCallers"/>
	<xsl:param name="crossReferenceCallers"/>
	<xsl:param name="showFootnotes" select="true()"/>
	<xsl:param name="showCrossReferences" select="true()"/>
	<xsl:param name="showExtendedFootnotes" select="true()"/>
	<xsl:param name="showExtendedCrossReferences" select="true()"/>
	<xsl:param name="hideFootnoteCallers" select="false()"/>

	<!-- Markers shown as editable text instead of comments -->
	<xsl:variable name="showMarkers" select="false()"/>
	<xsl:variable name="showFigures" select="true()"/>
	<xsl:variable name="showMilestones" select="true()"/>
	<!-- Notes with no elements inside: the caller, then comments and text (the footnote editor reads them so) -->
	<xsl:variable name="flatNotes" select="false()"/>

	<xsl:template match="usx">
		<div class="usfm" data-book="{$book}">
			<xsl:apply-templates/>
		</div>
	</xsl:template>

	<xsl:template match="book">
		<p>
			<xsl:call-template name="class"><xsl:with-param name="kind" select="'para'"/></xsl:call-template>
			<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat('\id ', @code, ' ')"/></xsl:call-template>
			<xsl:apply-templates/>
		</p>
	</xsl:template>

	<xsl:template match="para">
		<p>
			<xsl:call-template name="class"><xsl:with-param name="kind" select="'para'"/></xsl:call-template>
			<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat('\', @style, ' ')"/></xsl:call-template>
			<xsl:apply-templates/>
		</p>
	</xsl:template>

	<xsl:template match="chapter[@number]">
		<xsl:call-template name="number">
			<xsl:with-param name="element" select="'p'"/>
			<xsl:with-param name="kind" select="'chapter'"/>
			<xsl:with-param name="usfm" select="concat('\c ', @number, substring(concat(' \ca ', @altnumber, '\ca*'), 1 div boolean(@altnumber)),
				substring(concat('\cp ', @pubnumber), 1 div boolean(@pubnumber)))"/>
		</xsl:call-template>
	</xsl:template>

	<xsl:template match="verse[@number]">
		<xsl:call-template name="number">
			<xsl:with-param name="element" select="'span'"/>
			<xsl:with-param name="kind" select="'verse'"/>
			<xsl:with-param name="usfm" select="concat('\v ', @number, ' ', substring(concat('\va ', @altnumber, '\va*'), 1 div boolean(@altnumber)),
				substring(' ', 1 div boolean(@altnumber and @pubnumber)), substring(concat('\vp ', @pubnumber, '\vp*'), 1 div boolean(@pubnumber)))"/>
		</xsl:call-template>
	</xsl:template>

	<xsl:template match="char">
		<xsl:variable name="marker" select="concat('\', substring('+', 1 div boolean(parent::char)), @style)"/>
		<span>
			<xsl:call-template name="class"/>
			<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat($marker, ' ')"/></xsl:call-template>
			<xsl:apply-templates/>
			<xsl:call-template name="end"><xsl:with-param name="marker" select="$marker"/></xsl:call-template>
		</span>
	</xsl:template>

	<!-- In a flat note: a character style's markers as comments and its text, with no element -->
	<xsl:template match="char" mode="flat">
		<xsl:variable name="marker" select="concat('\', substring('+', 1 div boolean(parent::char)), @style)"/>
		<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat($marker, ' ')"/></xsl:call-template>
		<xsl:apply-templates mode="flat"/>
		<xsl:call-template name="end"><xsl:with-param name="marker" select="$marker"/></xsl:call-template>
	</xsl:template>

	<xsl:template match="node()" mode="flat">
		<xsl:apply-templates select="."/>
	</xsl:template>

	<xsl:template match="note">
		<xsl:variable name="crossReference" select="@style = 'x' or @style = 'ex'"/>
		<xsl:variable name="shown" select="(@style = 'x' and $showCrossReferences) or (@style = 'ex' and $showExtendedCrossReferences) or
			(@style = 'ef' and $showExtendedFootnotes) or (not($crossReference or @style = 'ef') and $showFootnotes)"/>
		<xsl:variable name="caller">
			<xsl:if test="@caller != '-' and not($showMarkers or $hideFootnoteCallers)">
				<xsl:choose>
					<xsl:when test="@caller != '+'"><xsl:value-of select="@caller"/></xsl:when>
					<xsl:otherwise>
						<!-- The callers go in turn through the chapter's footnotes, and through its cross references -->
						<xsl:variable name="alike" select="preceding::note[@caller = '+'][(@style = 'x' or @style = 'ex') = $crossReference]"/>
						<xsl:variable name="before" select="preceding::chapter[@number][1]/preceding::note[@caller = '+'][(@style = 'x' or @style = 'ex') = $crossReference]"/>
						<xsl:value-of select="usfm:GetNthCaller(concat(substring($crossReferenceCallers, 1 div $crossReference),
							substring($footnoteCallers, 1 div not($crossReference))), count($alike) - count($before) + 1)"/>
					</xsl:otherwise>
				</xsl:choose>
			</xsl:if>
		</xsl:variable>
		<span data-caller="{@caller}">
			<xsl:call-template name="class">
				<xsl:with-param name="kind" select="concat('note', substring(' hidden', 1 div not($shown)))"/>
			</xsl:call-template>
			<xsl:choose>
				<!-- Flat: the caller, then the note's markers as comments and its text, with no elements inside -->
				<xsl:when test="$flatNotes">
					<xsl:value-of select="$caller"/>
					<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat('\', @style, ' ', @caller, ' ')"/></xsl:call-template>
					<xsl:apply-templates mode="flat"/>
				</xsl:when>
				<xsl:otherwise>
					<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat('\', @style, ' ', @caller, ' ')"/></xsl:call-template>
					<xsl:if test="string($caller)">
						<span class="caller" contenteditable="false"><xsl:value-of select="$caller"/></span>
					</xsl:if>
					<span class="notebody">
						<xsl:apply-templates/>
						<xsl:if test="not(node())">&#xFEFF;</xsl:if>
					</span>
				</xsl:otherwise>
			</xsl:choose>
			<xsl:call-template name="end"><xsl:with-param name="marker" select="concat('\', @style)"/></xsl:call-template>
		</span>
	</xsl:template>

	<xsl:template match="figure">
		<xsl:if test="$showFigures">
			<span>
				<xsl:call-template name="class"><xsl:with-param name="kind" select="'figure'"/></xsl:call-template>
				<xsl:call-template name="marker"><xsl:with-param name="usfm" select="'\fig '"/></xsl:call-template>
				<xsl:if test="not($showMarkers)">
					<img src="{usfm:FindScaledFigurePath(string($scrTextName), string(@file))}" alt="{@alt}" contenteditable="false"/>
				</xsl:if>
				<xsl:apply-templates/>
				<xsl:call-template name="end"><xsl:with-param name="marker" select="'\fig'"/></xsl:call-template>
			</span>
		</xsl:if>
	</xsl:template>

	<xsl:template match="ms">
		<xsl:variable name="usfm">
			<xsl:value-of select="concat('\', @style)"/>
			<xsl:call-template name="attributes"><xsl:with-param name="bar" select="' |'"/></xsl:call-template>
			<xsl:text>\*</xsl:text>
		</xsl:variable>
		<xsl:call-template name="marker"><xsl:with-param name="usfm" select="string($usfm)"/></xsl:call-template>
		<xsl:if test="$showMilestones and not($showMarkers)">
			<span contenteditable="false">
				<xsl:call-template name="class"><xsl:with-param name="kind" select="'milestone'"/></xsl:call-template>
				<xsl:value-of select="@style"/>
			</span>
		</xsl:if>
	</xsl:template>

	<xsl:template match="unmatched">
		<xsl:call-template name="marker"><xsl:with-param name="usfm" select="concat('\', @marker)"/></xsl:call-template>
		<xsl:if test="not($showMarkers)">
			<span class="unmatched invalid" contenteditable="false"><xsl:value-of select="concat('\', @marker)"/></span>
		</xsl:if>
	</xsl:template>

	<!-- An annotation (note, spelling...) that the converter put around some text or at a verse -->
	<xsl:template match="annot">
		<span class="annot {@style}" data-annot-id="{@id}">
			<xsl:if test="@icon"><xsl:attribute name="data-icon"><xsl:value-of select="@icon"/></xsl:attribute></xsl:if>
			<xsl:apply-templates/>
			<xsl:if test="not(node())">&#xFEFF;</xsl:if>
		</span>
	</xsl:template>

	<xsl:template match="text()">
		<xsl:value-of select="usfm:RenderSpaces(string(.), true())"/>
	</xsl:template>

	<!-- The class (the element's kind, usfm_STYLE, and "invalid" or "unknown" from its status) and data-style -->
	<xsl:template name="class">
		<xsl:param name="kind"/>
		<xsl:attribute name="class"><xsl:value-of select="normalize-space(concat($kind, ' usfm_', @style, ' ', @status))"/></xsl:attribute>
		<xsl:attribute name="data-style"><xsl:value-of select="@style"/></xsl:attribute>
	</xsl:template>

	<!-- USFM the page doesn't show: a comment; or, when markers are shown, text the page shows and edits -->
	<xsl:template name="marker">
		<xsl:param name="usfm"/>
		<xsl:choose>
			<xsl:when test="$showMarkers"><span class="marker"><xsl:value-of select="$usfm"/></span></xsl:when>
			<xsl:otherwise><xsl:comment>usfm:<xsl:value-of select="ext:EscapeComment($usfm)"/></xsl:comment></xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<!-- The end of a character style, note or figure, with its attributes; none when the USFM leaves it open -->
	<xsl:template name="end">
		<xsl:param name="marker"/>
		<xsl:if test="not(@closed = 'false')">
			<xsl:variable name="usfm">
				<xsl:call-template name="attributes"><xsl:with-param name="bar" select="'|'"/></xsl:call-template>
				<xsl:value-of select="concat($marker, '*')"/>
			</xsl:variable>
			<xsl:call-template name="marker"><xsl:with-param name="usfm" select="string($usfm)"/></xsl:call-template>
		</xsl:if>
	</xsl:template>

	<!-- The USFM attributes (a figure's file is src), after the bar; the default attribute alone as its value -->
	<xsl:template name="attributes">
		<xsl:param name="bar"/>
		<xsl:variable name="attributes" select="@*[not(name() = 'style' or name() = 'closed' or name() = 'status' or name() = 'caller')]"/>
		<xsl:if test="$attributes"><xsl:value-of select="$bar"/></xsl:if>
		<xsl:for-each select="$attributes">
			<xsl:if test="position() > 1"><xsl:text> </xsl:text></xsl:if>
			<xsl:value-of select="usfm:GetStyleAttributeStr(string($scrTextName), string($book), count($attributes), string(../@style),
				concat(substring('src', 1 div (name() = 'file')), substring(name(), 1 div (name() != 'file'))), string(.))"/>
		</xsl:for-each>
	</xsl:template>

	<!-- A chapter or verse number: its USFM and the number the page shows; or, when markers are shown, the USFM as text -->
	<xsl:template name="number">
		<xsl:param name="element"/>
		<xsl:param name="kind"/>
		<xsl:param name="usfm"/>
		<xsl:if test="not($showMarkers)">
			<xsl:call-template name="marker"><xsl:with-param name="usfm" select="$usfm"/></xsl:call-template>
		</xsl:if>
		<xsl:element name="{$element}">
			<xsl:call-template name="class"><xsl:with-param name="kind" select="$kind"/></xsl:call-template>
			<xsl:attribute name="data-{$kind}"><xsl:value-of select="@number"/></xsl:attribute>
			<xsl:choose>
				<xsl:when test="$showMarkers"><xsl:value-of select="$usfm"/></xsl:when>
				<xsl:otherwise>
					<xsl:attribute name="contenteditable">false</xsl:attribute>
					<xsl:value-of select="@number[not(../@pubnumber)] | @pubnumber"/>
				</xsl:otherwise>
			</xsl:choose>
		</xsl:element>
		<xsl:apply-templates/>
	</xsl:template>
</xsl:stylesheet>
